// Plain stand-ins for the social SDK (Facebook.Unity), the marketing SDK (Swrve,
// Swrve.Messaging, SwrveComponent), the attribution SDK (Kochava) and a few namespaces the
// scripts import, written for headless runs of the game's scripts. None of this is the
// plug-ins' code: it was written from the names and call shapes the scripts use. Nothing here
// touches the network or returns canned data: the social SDK is never logged in and every
// request it gets fails with Error == "not available", one log line each.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>HTTP verb of a Graph API request.</summary>
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE,
    }

    /// <summary>Callback taking the result of a request.</summary>
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>Called when FB.Init has finished.</summary>
    public delegate void InitDelegate();

    /// <summary>Called when the SDK shows or hides its own UI over the game.</summary>
    public delegate void HideUnityDelegate(bool isUnityShown);

    /// <summary>Outcome of any SDK request.</summary>
    public interface IResult
    {
        /// <summary>Null on success, otherwise a message.</summary>
        string Error { get; }

        /// <summary>The response text as received.</summary>
        string RawResult { get; }

        /// <summary>The parsed response, or null.</summary>
        IDictionary<string, object> ResultDictionary { get; }

        /// <summary>True when the user dismissed the request.</summary>
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface IAppInviteResult : IResult
    {
    }

    /// <summary>The logged-in user's token. There is never one here.</summary>
    public class AccessToken
    {
        /// <summary>Always null: nobody is ever logged in.</summary>
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; } = string.Empty;

        public string UserId { get; private set; } = string.Empty;

        public DateTime ExpirationTime { get; private set; }

        public IEnumerable<string> Permissions { get; private set; } = new List<string>();
    }

    /// <summary>A failed result, used for every request.</summary>
    internal sealed class UnavailableResult : ILoginResult, IGraphResult, IShareResult, IAppInviteResult
    {
        internal const string Message = "not available";

        readonly string request;

        internal UnavailableResult(string request)
        {
            this.request = request;
        }

        public string Error => Message;

        public string RawResult => string.Empty;

        public IDictionary<string, object> ResultDictionary => null;

        public bool Cancelled => false;

        public AccessToken AccessToken => null;

        public IList<object> ResultList => null;

        public string PostId => null;

        public override string ToString()
        {
            return "Facebook result (" + request + "): error \"" + Message + "\"";
        }
    }

    /// <summary>
    /// The SDK's entry points. The social network is not reachable in headless runs: the user is
    /// never logged in and every request calls back (synchronously) with an error result.
    /// </summary>
    public static class FB
    {
        static bool s_initialized;

        public static bool IsInitialized => s_initialized;

        /// <summary>Always false.</summary>
        public static bool IsLoggedIn => false;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            s_initialized = true;
            Debug.Log("FB.Init: social SDK not available in this build.");
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Refuse(callback, "login (read permissions)");
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Refuse(callback, "login (publish permissions)");
        }

        public static void LogOut()
        {
        }

        /// <summary>Logs the request as refused, then calls back with the failed result.</summary>
        static void Refuse<T>(FacebookDelegate<T> callback, string request) where T : IResult
        {
            UnavailableResult result = new UnavailableResult(request);
            Debug.Log(result.ToString());
            callback?.Invoke((T)(IResult)result);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Refuse(callback, method + " " + query);
        }

        public static void FeedShare(
            string toId = "",
            Uri link = null,
            string linkName = "",
            string linkCaption = "",
            string linkDescription = "",
            Uri picture = null,
            string mediaSource = "",
            FacebookDelegate<IShareResult> callback = null)
        {
            Refuse(callback, "feed share");
        }

        /// <summary>Mobile-only calls.</summary>
        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Refuse(callback, "app invite");
            }
        }
    }
}

namespace Swrve
{
    using Swrve.Messaging;

    /// <summary>Receives push notifications.</summary>
    public interface ISwrvePushNotificationListener
    {
        void OnNotificationReceived(Dictionary<string, object> notificationJson);

        void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson);
    }

    /// <summary>Settings read by SwrveComponent.Init. Only stored here.</summary>
    public class SwrveConfig
    {
        public bool PushNotificationEnabled { get; set; }

        public string GCMSenderId { get; set; }

        public string EventsServer { get; set; }

        public string ContentServer { get; set; }
    }

    /// <summary>The SDK object. It sends nothing and shows no messages.</summary>
    public class SwrveSDK
    {
        static readonly string s_localUserId = Guid.NewGuid().ToString();

        /// <summary>A local identifier made once per process.</summary>
        public string UserId => s_localUserId;

        public ISwrveMessageListener GlobalMessageListener { get; set; }

        public ISwrvePushNotificationListener PushNotificationListener { get; set; }
    }
}

namespace Swrve.Messaging
{
    /// <summary>Receives in-app message events (never raised here).</summary>
    public interface ISwrveMessageListener
    {
        void OnShow(SwrveMessageFormat format);

        void OnShowing(SwrveMessageFormat format);

        void OnDismiss(SwrveMessageFormat format);
    }

    /// <summary>One layout of an in-app message.</summary>
    public class SwrveMessageFormat
    {
        public string Name { get; set; } = string.Empty;

        public override string ToString()
        {
            return "SwrveMessageFormat(" + Name + ")";
        }
    }
}

/// <summary>
/// Scene component of the marketing SDK. Instance is the live one (set in Awake); when none
/// exists it is created on a new "SwrveComponent" GameObject kept across scene loads.
/// Config and SDK are never null. Init only logs.
/// </summary>
public class SwrveComponent : MonoBehaviour
{
    static SwrveComponent s_instance;

    public Swrve.SwrveConfig Config = new Swrve.SwrveConfig();

    public Swrve.SwrveSDK SDK = new Swrve.SwrveSDK();

    public static SwrveComponent Instance
    {
        get
        {
            if (s_instance == null)
            {
                var host = new GameObject("SwrveComponent");
                DontDestroyOnLoad(host);
                s_instance = host.AddComponent<SwrveComponent>();
            }
            return s_instance;
        }
    }

    void Awake()
    {
        s_instance = this;
        if (Config == null)
            Config = new Swrve.SwrveConfig();
        if (SDK == null)
            SDK = new Swrve.SwrveSDK();
    }

    public void Init(int appId, string apiKey)
    {
        Debug.Log("SwrveComponent.Init(" + appId + "): marketing SDK not available in this build; nothing is sent.");
    }
}

/// <summary>Scene component of the attribution SDK. Does nothing.</summary>
public class Kochava : MonoBehaviour
{
}

// Namespaces the scripts import without using any of their names. Each holds one internal
// type so that the namespace exists.
namespace SimpleJSON
{
    internal static class NamespacePlaceholder { }
}

namespace Mp.Pvp
{
    internal static class NamespacePlaceholder { }
}

namespace LorbeRel
{
    internal static class NamespacePlaceholder { }
}

namespace UnifiedLeaderboardEnums
{
    internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Events
{
    internal static class PluginsNamespacePlaceholder { }
}

namespace UnityEngine.EventSystems
{
    internal static class PluginsNamespacePlaceholder { }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class PluginsNamespacePlaceholder { }
}
