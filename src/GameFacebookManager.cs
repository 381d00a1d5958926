/*
 * Wraps the Facebook SDK as a singleton for login, permission checks, score posting, the
 * leaderboard download, wall sharing, invites and profile pictures. Login and RequestPermissions
 * both report to LoginCallback. Once email, user_friends and publish_actions are all granted,
 * LoginCallback loads the user, which in turn fetches the leaderboard and own score, and replays
 * any pending nextAction. Actions called while logged out store nextAction and start a login, so
 * they resume afterwards. The leaderboard is kept in four parallel lists, whose avatars fill in as
 * images arrive. Logout clears the user, permission and leaderboard caches.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;

public class GameFacebookManager : Singleton<GameFacebookManager>
{

    private const string FB_APP_ID = "YOUR_FACEBOOK_APP_ID";

    public const int NEXT_ACTION_NONE = 0;
    public const int NEXT_ACTION_POST_SCORE = 1;
    public const int NEXT_ACTION_POST_TO_WALL = 2;
    public const int NEXT_ACTION_POST_REQUEST_PERMISSION = 3;

    /// <summary>
    /// Pending action set by SaveScore or the public PostScoreToWall when a login is needed.
    /// OnNextAction runs it after a successful login and then resets it to NEXT_ACTION_NONE.
    /// </summary>
    private int nextAction;

    private bool initiated = false;
    public bool logged_in;
    /// <summary>
    /// Whether the sign-in analytics event has been sent. Init and Logout clear it, so the event
    /// fires once per session.
    /// </summary>
    private bool logged = false;
    /// <summary>
    /// Result of the last CheckPermissions. LoginCallback and ReauthSuccess read it to decide
    /// whether to continue.
    /// </summary>
    private bool permission_valid;
    /// <summary>
    /// Cached permission list. When it is non-null, CheckPermissions uses it instead of the token's
    /// list. RequestPermissions and Logout set it to null, so the next check reads the token again.
    /// </summary>
    private List<string> current_permissions = null;

    public string currentId = string.Empty;

    public bool leaderboard_loaded = false;
    /// <summary>
    /// Parallel leaderboard lists: index i of each list refers to the same entry. Avatar slots stay
    /// null until their image loads.
    /// </summary>
    public List<Sprite> userListAvatars;
    public List<string> userListNames;
    public List<string> userListIds;
    public List<long> userListScores;

    public Sprite currentAvatar;
    string score_message = string.Empty;
    string score_url = string.Empty;
    string score_url_name = string.Empty;
    string score_image_url = string.Empty;
    string score_image_caption = string.Empty;
    Action<string, object> score_completion_handler;
    /// <summary>
    /// Highest score known locally. OnGetScoreComplete takes it from the server and SaveScore
    /// raises it, and only higher scores are posted.
    /// </summary>
    long best_score = 0;

    public bool share_dialog_active = false;
    /// <summary>
    /// False after Login and true after RequestPermissions or Init. It tells LoginCallback whether
    /// it may ask for publish permission.
    /// </summary>
    public bool requested_permisions = false;

    // Use this for initialization
    void Start()
    {
        FacebookLog("Start");
    }

    public void Init()
    {
        // Runs once per instance; later calls do nothing.
        if (!initiated)
        {
            requested_permisions = true;

            FB.Init();
            leaderboard_loaded = false;
            userListAvatars = null;
            userListNames = null;
            userListIds = null;
            userListScores = null;

            currentAvatar = null;
            initiated = true;

            FacebookLog("Init: Set logged to false");
            logged = false;
        }
    }

    public void Login()
    {
        FacebookLog("Logging in...");
        string[] read_permissions = new string[] { "email", "user_friends" };
        // Marks this as a read login, so LoginCallback will ask for publish permission if it is
        // still missing.
        requested_permisions = false;
        FB.LogInWithReadPermissions(read_permissions, LoginCallback);
    }

    void LoginCallback(ILoginResult result)
    {
        if (result.Error != null)
        {
            FacebookLog("Error logging in: " + result.Error);
        }
        else
        {
            FacebookLog(" *** GameFacebook >> LoginSuccess *** ");

            logged_in = true;

            // After a read login, CheckPermissions(true) may start a publish login. That login
            // calls back here with requested_permisions true, so the second pass only checks and
            // does not request again.
            if (!requested_permisions)
                CheckPermissions(true);
            else
                CheckPermissions(false);

            // With permissions still missing, nothing more happens here, and nextAction stays
            // pending for the publish login's callback.
            if (permission_valid)
            {
                GetMyUserData();

                FacebookLog(" nextAction: " + nextAction);
                OnNextAction();
            }
        }
    }

    public bool IsLoggedIn()
    {
        return FB.IsLoggedIn;
    }

    public void Logout()
    {
        FacebookLog("Logging Out...");
        FB.LogOut();
        logged_in = false;
        // Dropping the cached permissions makes the next CheckPermissions read the new token.
        current_permissions = null;

        if (userListAvatars != null)
        {
            for (int i = 0; i < userListAvatars.Count; i++)
            {
                if (userListAvatars[i] != null)
                {
                    // Avatar sprites come from Sprite.Create, so they are destroyed as Unity
                    // objects before the list is dropped.
                    GameObject.Destroy(userListAvatars[i]);
                    userListAvatars[i] = null;
                }
            }

            userListAvatars.Clear();
            userListAvatars = null;
        }

        if (userListNames != null)
        {
            for (int i = 0; i < userListNames.Count; i++)
            {
                userListNames[i] = null;
            }
            userListNames.Clear();
            userListNames = null;
        }

        if (userListIds != null)
        {
            for (int i = 0; i < userListIds.Count; i++)
            {
                userListIds[i] = null;
            }
            userListIds.Clear();
            userListIds = null;
        }

        if (userListScores != null)
        {
            userListScores.Clear();
            userListScores = null;
        }

        currentAvatar = null;
        currentId = string.Empty;

        leaderboard_loaded = false;
        requested_permisions = false;

        FacebookLog("Logout: Set logged to false");
        // Lets the next successful user fetch send the sign-in analytics event again. best_score
        // and nextAction are kept.
        logged = false;

    }

    public void ReauthSuccess()
    {
        FacebookLog(" *** Facebook >> ReauthSuccess ***  permissionIsValid: " + permission_valid);

        logged_in = true;
        // Only checks; a missing permission is not requested again from here.
        CheckPermissions(false);

        if (permission_valid)
        {
            GetMyUserData();
            OnNextAction();
        }
    }

    #region API calls

    public void GetMyUserDataCallback(IGraphResult result)
    {

        FacebookLog("Facebook >> OnGetMeComplete >> result: " + result);
        if (result != null && result.ResultDictionary != null && result.Error == null)
        {
            // A response without an "id" entry throws here.
            currentId = (string)result.ResultDictionary["id"];

            if (!logged)
            {
                FacebookLog("logged = " + logged);
                Analytics.LogUserActionSignIn(currentId);
                logged = true;
            }

            // The avatar arrives later through a coroutine. currentAvatar stays null until then,
            // and also stays null after a failed download.
            FetchProfileImageForUserId(currentId, delegate (Texture2D tex)
            {
                if (tex != null)
                {
                   currentAvatar = CreateAvatarSprite(tex);
                }
            }
                                      );
            // The leaderboard and own-score requests run concurrently, and each callback updates
            // its own fields.
            GetLeaderBoard();
            GetMyScore();

        }
    }

    public bool CheckPermissions(bool request = true)
    {

        FacebookLog("Check permissions");

        if (!IsLoggedIn())
            return false;

        bool hasPermissions = false;
        int validPermission = 0;
        List<string> permissions = AccessToken.CurrentAccessToken.Permissions.ToList<string>();

        if (current_permissions != null)
        {
            FacebookLog("use stored permissions!");
            // A stored list from an earlier check takes precedence over the token's list until
            // RequestPermissions or Logout clears it.
            permissions = current_permissions;
        }

        if (permissions != null && permissions.Count > 0)
        {
            current_permissions = new List<string>(permissions);
            foreach (string permission in permissions)
            {
                FacebookLog("permission: " + permission);
                if (permission == "email" || permission == "publish_actions" || permission == "user_friends")

                    validPermission++;
            }
        }

        // Each entry naming email, publish_actions or user_friends adds one, and at least three
        // are needed. Example: email and user_friends alone give 2, so hasPermissions is false,
        // and when request is true a publish login starts.
        if (validPermission >= 3)
        {
            hasPermissions = true;
        }

        // The request is asynchronous. This call still returns false, and the outcome arrives at
        // LoginCallback.
        if (request && !hasPermissions)
        {
            RequestPermissions();
        }

        permission_valid = hasPermissions;
        return hasPermissions;
    }

    /// <summary>
    /// The publish login reports to LoginCallback, as Login does.
    /// </summary>
    public void RequestPermissions()
    {
        FacebookLog("Requesting permissions...");
        // Clearing the cache makes the post-login check read the token produced by the publish
        // login.
        current_permissions = null;
        string[] write_permissions = new string[] { "publish_actions" };
        requested_permisions = true;
        FB.LogInWithPublishPermissions(write_permissions, LoginCallback);
    }

    public void ClearNextAction()
    {
        nextAction = NEXT_ACTION_NONE;
    }

    void OnNextAction()
    {
        FacebookLog("GameFacebook >> OnNextAction: " + nextAction);
        // Both post actions send UserData.Instance.lastLevelUnlocked as the score, not the score
        // passed to the public PostScoreToWall.
        if (nextAction == NEXT_ACTION_POST_SCORE)
        {
            SaveScore(UserData.Instance.lastLevelUnlocked);
        }
        else if (nextAction == NEXT_ACTION_POST_TO_WALL)
        {
            SaveScore(UserData.Instance.lastLevelUnlocked);
            // Uses the message, links and handler stored by the public overload before login began.
            PostScoreToWall(score_completion_handler);
        }
        else if (nextAction == NEXT_ACTION_POST_REQUEST_PERMISSION)
        {
        }
        // Reset after dispatch, so a later login does not replay the same action.
        nextAction = NEXT_ACTION_NONE;
    }
    
    public void SaveScore(int score)
    {
        FacebookLog("Facebook >> SaveScore >>> score: " + score);

        bool is_logged = FB.IsLoggedIn;
        if (!is_logged)
        {
            FacebookLog("not logged in, time to login");
            nextAction = NEXT_ACTION_POST_SCORE;
            Login();
            return;
        }

        // request defaults to true, so a missing permission starts a publish login here, and the
        // pending action runs from that login's callback.
        bool permission_result = CheckPermissions();
        if (!permission_result)
        {
            FacebookLog("not valid permissions in, request them!");
            nextAction = NEXT_ACTION_POST_SCORE;
            return;
        }

        // Only a new best is posted, and best_score rises before the request completes. Example:
        // with best 12, SaveScore(10) posts nothing, while SaveScore(15) posts score=15 and sets
        // best to 15.
        if (score > best_score)
        {
            string url = "me/scores";
            best_score = score;
            Dictionary<string, string> form = new Dictionary<string, string>();
            form["score"] = score.ToString();
            FB.API(url, HttpMethod.POST, OnPostGraphComplete, form);
        }
    }

    void OnPostGraphComplete(IGraphResult result)
    {
        FacebookLog("OnPostGraphComplete. Result: " + result);
    }

    public void GetMyUserData()
    {
        FacebookLog("GetMyUserData");
        string myUserData = "me";
        FB.API(myUserData, HttpMethod.GET, GetMyUserDataCallback);
    }

    public void GetMyScore()
    {
        FacebookLog("GetMyScore");
        string url = "me/scores";
        FB.API(url, HttpMethod.GET, OnGetScoreComplete);
    }

    void OnGetScoreComplete(IGraphResult result)
    {
        FacebookLog("OnGetScoreComplete Result: " + result.RawResult + " Error: " + result.Error);

        IDictionary<string, object> dictionary = result.ResultDictionary;
        if (dictionary != null)
        {
            List<object> scoresList = dictionary["data"] as List<object>;

            // Only the first entry of data sets currentId and best_score; an empty list changes
            // nothing.
            if (scoresList.Count > 0)
            {
                Dictionary<string, object> score = scoresList[0] as Dictionary<string, object>;
                Dictionary<string, object> user = score["user"] as Dictionary<string, object>;

                // The unboxing cast needs the value boxed as a long; any other numeric type
                // throws.
                long scoreValue = (long)score["score"];
                string user_id = user["id"] as string;
                string user_name = user["name"] as string;

                currentId = user_id;
                best_score = scoreValue;
            }
        }
    }

    public void GetLeaderBoard()
    {
        FacebookLog("Facebook >> GetFriendScores");
        string url = "/app/scores";
        FB.API(url, HttpMethod.GET, OnLeaderboardComplete);
        // The global flag is cleared when the request is sent. The first avatar callback sets it
        // again, whether the download succeeded or failed, while leaderboard_loaded is set as soon
        // as the lists are built.
        GlobalVars.leader_boards_loaded = false;
    }

    void OnLeaderboardComplete(IGraphResult result)
    {
        FacebookLog(" OnLeaderboardComplete Result: " + result);

        // A failed request leaves the lists as they were, as GetMyUserDataCallback does.
        if (result != null && result.ResultDictionary != null && result.Error == null)
        {
            IDictionary<string, object> dictionary = result.ResultDictionary;
            List<object> boardData = dictionary["data"] as List<object>;

            if (userListAvatars != null)
            {
                userListAvatars.Clear();
                userListAvatars = null;
            }

            if (userListNames != null)
            {
                userListNames.Clear();
                userListNames = null;
            }

            if (userListIds != null)
            {
                userListIds.Clear();
                userListIds = null;
            }

            if (userListScores != null)
            {
                userListScores.Clear();
                userListScores = null;
            }
            // Fresh lists replace the old ones on every successful response.
            userListAvatars = new List<Sprite>();
            userListNames = new List<string>();
            userListScores = new List<long>();
            userListIds = new List<string>();
            for (int i = 0; i < boardData.Count; i++)
            {
                Dictionary<string, object> score = boardData[i] as Dictionary<string, object>;
                Dictionary<string, object> user = score["user"] as Dictionary<string, object>;
                long scoreValue = (long)score["score"];
                string user_id = user["id"] as string;
                string user_name = user["name"] as string;

                FacebookLog("id: " + user_id + " , name: " + user_name + " , score: " + scoreValue);

                userListNames.Add(user_name);
                userListScores.Add(scoreValue);
                userListIds.Add(user_id);
                // The null placeholder keeps the avatar list aligned with the other three until
                // the image arrives.
                userListAvatars.Add(null);

                // Copy of i, so each callback writes its own slot; the for-loop variable itself is
                // shared by all closures.
                int index = i;
                FetchProfileImageForUserId(user_id, delegate (Texture2D tex)
                {
                    FacebookLog("Texture loaded for index " + index);
                    if (tex != null)
                    {
                        // Writes into whichever list userListAvatars refers to when the image
                        // arrives.
                        userListAvatars[index] = CreateAvatarSprite(tex);
                    }
                    GlobalVars.leader_boards_loaded = true;
                }
                                          );
            }

            leaderboard_loaded = true;
        }
    }

    /// <summary>
    /// Crops the centred square of the texture. Example: 200x100 gives minWidth 100 and rect (50,
    /// 0, 100, 100), while 100x200 gives (0, 50, 100, 100). The pivot sits at three quarters of the
    /// height, and 150 pixels per unit makes this sprite about 0.67 units wide.
    /// </summary>
    Sprite CreateAvatarSprite(Texture2D tex)
    {
        float minWidth = Mathf.Min(tex.width, tex.height);

        if (minWidth < tex.width)
        {
            return Sprite.Create(tex, new Rect((tex.width - minWidth) / 2, 0, minWidth, minWidth), new Vector2(0.5f, 0.75f), minWidth * 3 / 2);
        }
        else
        {
            return Sprite.Create(tex, new Rect(0, (tex.height - minWidth) / 2, minWidth, minWidth), new Vector2(0.5f, 0.75f), minWidth * 3 / 2);
        }
    }


    /// <summary>
    /// Stores the link, image and handler in fields, so the private overload can use them now or,
    /// after a login, from OnNextAction.
    /// </summary>
    public void PostScoreToWall(int score, int level, int stars, string url, string url_name, string image_url, string image_caption, Action<string, object> wallPostCompletionHandler)
    {

        score_url = url;
        score_url_name = url_name;
        score_image_url = image_url;
        score_image_caption = image_caption;
        score_completion_handler = wallPostCompletionHandler;

        score_message = Locale.GetString("FACEBOOK_SCORE_MESSAGE");
        if (stars == 1)
        {
            // A one-star result swaps in its own template.
            score_message = Locale.GetString("FACEBOOK_SCORE_ONE_STAR");
        }

        string level_string = level.ToString();

        // From level 311 on, the message shows the normalized number followed by the BALL string
        // instead of the raw number.
        if (level >= 311)
        {
            level_string = UserData.NormalizeLevelNumber(level) + " " + Locale.GetString("BALL");
        }

        // PlayerPrefs.GetString returns an empty string for a missing key, so with no saga type
        // stored this test is simply false.
        if (PlayerPrefs.GetString("LastSagaType").Equals("AnniversarySagaScreen"))
        {
            level_string = level_string + " " + Locale.GetString("EVENT_NAME");
        }

        score_message = score_message.Replace("<level_number>", level_string);
        score_message = score_message.Replace("<score_value>", score.ToString());

        // <stars_number> is replaced only when stars is above one.
        if (stars > 1)
            score_message = score_message.Replace("<stars_number>", stars.ToString());

        // Unlike SaveScore, this path does not check permissions before sharing.
        bool is_logged = IsLoggedIn();

        if (!is_logged)
        {
            nextAction = NEXT_ACTION_POST_TO_WALL;
            Login();
            return;
        }

        PostScoreToWall(score_completion_handler);

    }

    /// <summary>
    /// score_url must be a valid absolute URI, because new Uri throws on null or malformed text. An
    /// empty image URL is sent as null.
    /// </summary>
    void PostScoreToWall(Action<string, object> completionHandler = null)
    {

        FacebookLog("score_url_name " + score_url_name);
        FacebookLog("score_url " + score_url);
        FacebookLog("score_message " + score_message);

        share_dialog_active = true;

        FB.FeedShare(
            "",
            new Uri(score_url),
            score_url_name,
            "",
            score_message,
            string.IsNullOrEmpty(score_image_url) ? null : new Uri(score_image_url),
            "",
            delegate (IShareResult sharecallback)
            {

                if (sharecallback.Error == null)
                {
                    FacebookLog("Share dialog succeeded.");
                }
                else
                {
                    FacebookLog("Share dialog failed.");
                }
                // The handler receives the share error, which is null on success, and the whole
                // result.
                if (completionHandler != null)
                    completionHandler(sharecallback.Error, sharecallback);

                AndroidJavaClass ajc = new AndroidJavaClass("com.prime31.UnityPlayerNativeActivity");
                if (ajc != null)
                    ajc.CallStatic("tryEnableImmersiveMode");

            }
        );
    }
    #endregion

    #region Invite player
    public void InvitePlayer(string app_url)
    {
        FacebookLog("InvitePlayer");
        // app_url must parse as a URI. No callback is passed, so the outcome is not observed here.
        FB.Mobile.AppInvite(
            new Uri(app_url)
        );
    }
    #endregion

    #region Get player picture

    /// <summary>
    /// Builds the Graph picture URL for the user and downloads it in a coroutine on this object.
    /// </summary>
    public void FetchProfileImageForUserId(string userId, Action<Texture2D> texture)
    {
        string fbapiUrl = "https://graph.facebook.com/" + userId + "/picture?type=large";
        StartCoroutine(fetchImageAtUrl(fbapiUrl, texture));
    }

    public IEnumerator fetchImageAtUrl(string url, Action<Texture2D> texture)
    {
        WWW www = new WWW(url);
        yield return www;

        // Any error text counts as failure, and the callback still fires, with null, so callers
        // are not left waiting.
        if (!string.IsNullOrEmpty(www.error))
        {
            FacebookLog("Error attempting to load profile image: " + www.error);
            texture.Fire(null);
            yield break;
        }
        else
        {
            texture.Fire(www.texture);
        }
    }

    #endregion

    void FacebookLog(object obj)
    {
    }
}

/// <summary>
/// Null-tolerant invokers: Fire does nothing when the delegate is null, so callers may pass no
/// callback.
/// </summary>
public static class ActionExtensions
{
    public static void Fire(this Action a)
    {
        var handler = a;
        if (a != null)
            handler();
    }

    public static void Fire<T>(this Action<T> a, T t)
    {
        var handler = a;
        if (handler != null)
            handler(t);
    }
}
