// Plain stand-in for the iTween tweening plug-in, written for headless runs of the game's
// scripts. It is not the plug-in's code: it was written from the names and call shapes the
// scripts use.
//
// Every call adds an iTween component to the target GameObject. Its Update advances the tween
// by Time.deltaTime with easing (default easeOutExpo, default time 1 s); at the end it sets the
// final value, destroys itself and, if the arguments named an "oncomplete" method, sends that
// message once to the target (or "oncompletetarget"). A zero time applies the end value at once
// and completes on the component's first Update. Starting a tween stops an older running tween
// of the same kind (move, scale, rotate, colour) on the same object, without its oncomplete.
// Easing curves and path helpers come from PluginTweenMath in LeanTween.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>Easing curves named as the plug-in names them.</summary>
    public enum EaseType
    {
        linear,
        spring,
        easeInQuad,
        easeOutQuad,
        easeInOutQuad,
        easeInCubic,
        easeOutCubic,
        easeInOutCubic,
        easeInQuart,
        easeOutQuart,
        easeInOutQuart,
        easeInQuint,
        easeOutQuint,
        easeInOutQuint,
        easeInSine,
        easeOutSine,
        easeInOutSine,
        easeInExpo,
        easeOutExpo,
        easeInOutExpo,
        easeInCirc,
        easeOutCirc,
        easeInOutCirc,
        bounce,
        easeInBounce,
        easeOutBounce,
        easeInOutBounce,
        easeInBack,
        easeOutBack,
        easeInOutBack,
        elastic,
        easeInElastic,
        easeOutElastic,
        easeInOutElastic,
        punch,
    }

    enum Kind { Move, Scale, Rotate, Color }

    sealed class ColorTarget
    {
        public SpriteRenderer sprite;
        public Renderer renderer;
        public TextMesh text;
        public Color from;
        public Color to;
    }

    const float DefaultTime = 1f;
    const EaseType DefaultEase = EaseType.easeOutExpo;

    /// <summary>Tweens that have not finished or been stopped (for Stop and Count).</summary>
    static readonly List<iTween> s_live = new List<iTween>();

    GameObject host;
    Kind kind;
    bool configured;
    bool started;
    bool finished;
    bool completeOnNextUpdate;
    float time = DefaultTime;
    float delay;
    float elapsed;
    PluginTweenMath.Ease ease = PluginTweenMath.FromITween(DefaultEase);
    bool isLocal;
    bool includeChildren = true;

    // Move / scale / rotate
    bool hasVector;
    Vector3 toV;
    bool hasX, hasY, hasZ;
    float toX, toY, toZ;
    Vector3[] pathPoints;
    bool moveToPath = true;
    Vector3 startV;
    Vector3 endV;
    PluginTweenMath.Path path;

    // Colour
    bool hasColor;
    Color toC;
    bool hasAlpha;
    float toAlpha;
    List<ColorTarget> colorTargets;

    // Completion
    string onComplete;
    GameObject onCompleteTarget;
    bool hasOnCompleteParams;
    object onCompleteParams;

    // ----- argument table -----

    /// <summary>Builds an argument table from name/value pairs.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        if (args == null)
            return table;
        if (args.Length % 2 != 0)
            Debug.LogWarning("iTween.Hash: odd number of arguments; the last one is ignored.");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] != null)
                table[args[i]] = args[i + 1];
        }
        return table;
    }

    // ----- entry points -----

    /// <summary>Tweens localScale to <paramref name="scale"/>.</summary>
    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        ScaleTo(target, Hash("scale", scale, "time", time));
    }

    /// <summary>Tweens localScale; keys "scale" (Vector3 or Transform), "x", "y", "z".</summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Scale, args);
    }

    /// <summary>Fades the alpha of every renderer and text in the object and its children.</summary>
    public static void FadeTo(GameObject target, float alpha, float time)
    {
        FadeTo(target, Hash("alpha", alpha, "time", time));
    }

    /// <summary>Fades alpha; key "alpha" (or "amount"), "includechildren".</summary>
    public static void FadeTo(GameObject target, Hashtable args)
    {
        Hashtable a = Normalize(args);
        if (!a.ContainsKey("alpha") && a.ContainsKey("amount"))
            a["alpha"] = a["amount"];
        a.Remove("color");
        Launch(target, Kind.Color, a);
    }

    /// <summary>Tweens the colour of every renderer and text in the object and its children.</summary>
    public static void ColorTo(GameObject target, Color color, float time)
    {
        ColorTo(target, Hash("color", color, "time", time));
    }

    /// <summary>Tweens colour; keys "color", "alpha" (or "a"), "includechildren".</summary>
    public static void ColorTo(GameObject target, Hashtable args)
    {
        Hashtable a = Normalize(args);
        if (!a.ContainsKey("alpha") && a.ContainsKey("a"))
            a["alpha"] = a["a"];
        Launch(target, Kind.Color, a);
    }

    /// <summary>Tweens the world position to <paramref name="position"/>.</summary>
    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        MoveTo(target, Hash("position", position, "time", time));
    }

    /// <summary>
    /// Tweens the position; keys "position" (Vector3 or Transform), "path" (Vector3[]),
    /// "x", "y", "z", "islocal", "movetopath".
    /// </summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Move, args);
    }

    /// <summary>Turns the object to the world Euler angles <paramref name="rotation"/> (shortest way).</summary>
    public static void RotateTo(GameObject target, Vector3 rotation, float time)
    {
        RotateTo(target, Hash("rotation", rotation, "time", time));
    }

    /// <summary>Turns the object; keys "rotation" (Vector3 Euler angles or Transform), "x", "y", "z", "islocal".</summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Rotate, args);
    }

    /// <summary>Stops every tween on the object, without calling oncomplete.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tw in s_live.ToArray())
        {
            if (ReferenceEquals(tw.host, target))
                tw.Kill();
        }
    }

    /// <summary>Stops every tween, without calling oncomplete.</summary>
    public static void Stop()
    {
        foreach (iTween tw in s_live.ToArray())
            tw.Kill();
    }

    /// <summary>Number of tweens still running (or waiting on their delay) on the object.</summary>
    public static int Count(GameObject target)
    {
        Prune();
        int n = 0;
        foreach (iTween tw in s_live)
            if (ReferenceEquals(tw.host, target))
                n++;
        return n;
    }

    /// <summary>Number of tweens still running (or waiting on their delay).</summary>
    public static int Count()
    {
        Prune();
        return s_live.Count;
    }

    // ----- set-up -----

    static Hashtable Normalize(Hashtable args)
    {
        var a = new Hashtable();
        if (args == null)
            return a;
        foreach (DictionaryEntry e in args)
        {
            string key = e.Key as string;
            a[key != null ? key.ToLowerInvariant() : e.Key] = e.Value;
        }
        return a;
    }

    static void Prune()
    {
        s_live.RemoveAll(tw => tw == null || tw.finished || tw.host == null);
    }

    static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        if (target == null)
        {
            Debug.LogWarning("iTween: tween requested on a missing GameObject; ignored.");
            return;
        }
        iTween tw = target.AddComponent<iTween>();
        tw.host = target;
        tw.Configure(kind, Normalize(args));
        s_live.Add(tw);
        if (tw.delay <= 0f && tw.time <= 0f)
        {
            // Zero time: the end value is set now; the component completes on its first Update.
            tw.Begin();
            tw.Apply(PluginTweenMath.Evaluate(tw.ease, 1f));
            tw.completeOnNextUpdate = true;
        }
    }

    void Configure(Kind k, Hashtable a)
    {
        kind = k;
        configured = true;

        if (a.ContainsKey("time"))
            time = ToFloat(a["time"], DefaultTime);
        if (a.ContainsKey("delay"))
            delay = ToFloat(a["delay"], 0f);
        if (a.ContainsKey("easetype"))
            ease = ToEase(a["easetype"]);
        if (a.ContainsKey("islocal"))
            isLocal = ToBool(a["islocal"], false);
        if (a.ContainsKey("includechildren"))
            includeChildren = ToBool(a["includechildren"], true);
        if (a.ContainsKey("movetopath"))
            moveToPath = ToBool(a["movetopath"], true);

        string vectorKey = k == Kind.Move ? "position" : k == Kind.Scale ? "scale" : k == Kind.Rotate ? "rotation" : null;
        if (vectorKey != null && a.ContainsKey(vectorKey))
        {
            object v = a[vectorKey];
            if (v is Vector3 vec)
            {
                hasVector = true;
                toV = vec;
            }
            else if (v is Transform tr && tr != null)
            {
                hasVector = true;
                if (k == Kind.Move)
                    toV = isLocal ? tr.localPosition : tr.position;
                else if (k == Kind.Scale)
                    toV = tr.localScale;
                else
                    toV = isLocal ? tr.localEulerAngles : tr.eulerAngles;
            }
        }
        if (k != Kind.Color)
        {
            if (a.ContainsKey("x")) { hasX = true; toX = ToFloat(a["x"], 0f); }
            if (a.ContainsKey("y")) { hasY = true; toY = ToFloat(a["y"], 0f); }
            if (a.ContainsKey("z")) { hasZ = true; toZ = ToFloat(a["z"], 0f); }
        }
        if (k == Kind.Move && a["path"] is Vector3[] pts && pts.Length > 0)
            pathPoints = (Vector3[])pts.Clone();
        if (k == Kind.Move && a["path"] is Transform[] tps && tps.Length > 0)
        {
            pathPoints = new Vector3[tps.Length];
            for (int i = 0; i < tps.Length; i++)
                pathPoints[i] = isLocal ? tps[i].localPosition : tps[i].position;
        }

        if (k == Kind.Color)
        {
            if (a["color"] is Color c)
            {
                hasColor = true;
                toC = c;
            }
            if (a.ContainsKey("alpha"))
            {
                hasAlpha = true;
                toAlpha = ToFloat(a["alpha"], 1f);
            }
        }

        if (a["oncomplete"] is string method && method.Length > 0)
            onComplete = method;
        if (a["oncompletetarget"] is GameObject completeTarget)
            onCompleteTarget = completeTarget;
        if (a.ContainsKey("oncompleteparams"))
        {
            hasOnCompleteParams = true;
            onCompleteParams = a["oncompleteparams"];
        }
    }

    static float ToFloat(object v, float fallback)
    {
        if (v == null)
            return fallback;
        try
        {
            return Convert.ToSingle(v, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return fallback;
        }
    }

    static bool ToBool(object v, bool fallback)
    {
        if (v is bool b)
            return b;
        if (v is string s && bool.TryParse(s, out bool parsed))
            return parsed;
        return fallback;
    }

    static PluginTweenMath.Ease ToEase(object v)
    {
        if (v is EaseType et)
            return PluginTweenMath.FromITween(et);
        if (v is string s && Enum.TryParse(s, true, out EaseType parsed))
            return PluginTweenMath.FromITween(parsed);
        return PluginTweenMath.FromITween(DefaultEase);
    }

    // ----- running -----

    void Update()
    {
        if (!configured || finished)
            return;
        if (host == null)
        {
            finished = true;
            return;
        }
        if (completeOnNextUpdate)
        {
            Complete();
            return;
        }
        float dt = Time.deltaTime;
        if (!started)
        {
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f)
                    return;
                dt = -delay;
                delay = 0f;
            }
            Begin();
            if (time <= 0f)
            {
                Apply(PluginTweenMath.Evaluate(ease, 1f));
                Complete();
                return;
            }
        }

        elapsed += dt;
        if (elapsed >= time)
        {
            Apply(PluginTweenMath.Evaluate(ease, 1f));
            Complete();
            return;
        }
        Apply(PluginTweenMath.Evaluate(ease, elapsed / time));
    }

    /// <summary>Reads start values and stops older tweens of the same kind on the object.</summary>
    void Begin()
    {
        started = true;
        foreach (iTween other in s_live.ToArray())
        {
            if (other != this && other.started && !other.finished && other.kind == kind
                && ReferenceEquals(other.host, host))
                other.Kill();
        }

        Transform t = host.transform;
        switch (kind)
        {
            case Kind.Move:
            {
                startV = isLocal ? t.localPosition : t.position;
                if (pathPoints != null)
                {
                    var pts = new List<Vector3>(pathPoints);
                    if (moveToPath)
                        pts.Insert(0, startV);
                    else
                        pts[0] = startV;
                    path = PluginTweenMath.Path.SplineThroughAll(pts);
                    endV = pts[pts.Count - 1];
                }
                else
                {
                    endV = WithAxes(hasVector ? toV : startV);
                }
                break;
            }
            case Kind.Scale:
                startV = t.localScale;
                endV = WithAxes(hasVector ? toV : startV);
                break;
            case Kind.Rotate:
            {
                startV = isLocal ? t.localEulerAngles : t.eulerAngles;
                Vector3 target = WithAxes(hasVector ? toV : startV);
                endV = new Vector3(
                    startV.x + ShortestDelta(startV.x, target.x),
                    startV.y + ShortestDelta(startV.y, target.y),
                    startV.z + ShortestDelta(startV.z, target.z));
                break;
            }
            case Kind.Color:
                CollectColorTargets();
                break;
        }
    }

    Vector3 WithAxes(Vector3 v)
    {
        if (hasX) v.x = toX;
        if (hasY) v.y = toY;
        if (hasZ) v.z = toZ;
        return v;
    }

    static float ShortestDelta(float from, float to)
    {
        float d = (to - from) % 360f;
        if (d > 180f)
            d -= 360f;
        else if (d < -180f)
            d += 360f;
        return d;
    }

    void CollectColorTargets()
    {
        colorTargets = new List<ColorTarget>();
        foreach (Renderer r in host.GetComponentsInChildren<Renderer>(true))
        {
            if (r == null || (!includeChildren && !ReferenceEquals(r.gameObject, host)))
                continue;
            var ct = new ColorTarget();
            if (r is SpriteRenderer sr)
            {
                ct.sprite = sr;
                ct.from = sr.color;
            }
            else
            {
                if (r.material == null)
                    continue;
                ct.renderer = r;
                ct.from = r.material.color;
            }
            ct.to = TargetColor(ct.from);
            colorTargets.Add(ct);
        }
        foreach (TextMesh tm in host.GetComponentsInChildren<TextMesh>(true))
        {
            if (tm == null || (!includeChildren && !ReferenceEquals(tm.gameObject, host)))
                continue;
            var ct = new ColorTarget { text = tm, from = tm.color };
            ct.to = TargetColor(ct.from);
            colorTargets.Add(ct);
        }
    }

    Color TargetColor(Color from)
    {
        Color to = hasColor ? toC : from;
        if (hasAlpha)
            to.a = toAlpha;
        return to;
    }

    void Apply(float e)
    {
        Transform t = host.transform;
        switch (kind)
        {
            case Kind.Move:
            {
                Vector3 p = path != null ? path.PointAt(e) : PluginTweenMath.Lerp(startV, endV, e);
                if (isLocal)
                    t.localPosition = p;
                else
                    t.position = p;
                break;
            }
            case Kind.Scale:
                t.localScale = PluginTweenMath.Lerp(startV, endV, e);
                break;
            case Kind.Rotate:
            {
                Vector3 r = PluginTweenMath.Lerp(startV, endV, e);
                if (isLocal)
                    t.localEulerAngles = r;
                else
                    t.eulerAngles = r;
                break;
            }
            case Kind.Color:
                if (colorTargets == null)
                    break;
                foreach (ColorTarget ct in colorTargets)
                {
                    Color c = PluginTweenMath.Lerp(ct.from, ct.to, e);
                    if (ct.sprite != null)
                        ct.sprite.color = c;
                    else if (ct.renderer != null && ct.renderer.material != null)
                        ct.renderer.material.color = c;
                    else if (ct.text != null)
                        ct.text.color = c;
                }
                break;
        }
    }

    /// <summary>Stops without calling oncomplete.</summary>
    void Kill()
    {
        if (finished)
            return;
        finished = true;
        s_live.Remove(this);
        if (this != null)
            Destroy(this);
    }

    void Complete()
    {
        finished = true;
        s_live.Remove(this);
        Destroy(this);
        if (onComplete == null)
            return;
        GameObject receiver = onCompleteTarget != null ? onCompleteTarget : host;
        if (receiver == null)
            return;
        if (hasOnCompleteParams)
            receiver.SendMessage(onComplete, onCompleteParams, SendMessageOptions.DontRequireReceiver);
        else
            receiver.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
    }
}
