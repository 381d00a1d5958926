// Plain stand-in for the LeanTween tweening plug-in, written for headless runs of the game's
// scripts. It is not the plug-in's code: it was written from the names and call shapes the
// scripts use.
//
// Tweens are advanced once per frame by Time.deltaTime from the Update of a hidden
// "~LeanTween" GameObject (created on first use, kept with DontDestroyOnLoad). Delay, "from"
// values and easing are honoured; onComplete fires exactly once at the end; cancel/cancelAll
// stop tweens without firing it; tweens whose GameObject was destroyed are dropped silently.
// A duration at or below InstantTime applies the end value at once, and onComplete then fires
// on the next tick.
//
// This file also holds PluginTweenMath (easing curves and path helpers), which iTween.cs uses.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Easing curves and loop types named as the plug-in names them.</summary>
public enum LeanTweenType
{
    notUsed,
    linear,
    easeOutQuad,
    easeInQuad,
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
    easeInBounce,
    easeOutBounce,
    easeInOutBounce,
    easeInBack,
    easeOutBack,
    easeInOutBack,
    easeInElastic,
    easeOutElastic,
    easeInOutElastic,
    punch,
    once,
    clamp,
    pingPong,
    animationCurve,
}

/// <summary>
/// One running tween, returned by every LeanTween entry point so calls can be chained.
/// </summary>
public class LTDescr
{
    internal enum Kind
    {
        Alpha, Color, Scale, Move, MoveLocal, MoveX, MoveY, MoveLocalX, MoveLocalY,
        MoveBezier, MoveSpline, RotateAround, RotateZ,
    }

    /// <summary>Called once when the tween reaches its end (not when it is cancelled).</summary>
    public Action onComplete;

    internal readonly GameObject go;
    internal readonly Kind kind;
    internal readonly float time;

    internal float toF;        // alpha, single axis, angle
    internal Vector3 toV;      // scale, position; axis for RotateAround
    internal Color toC;        // colour
    internal PluginTweenMath.Path path; // bezier / spline

    internal Action<float> onUpdate;
    internal bool removed;     // finished or cancelled; never ticks again

    PluginTweenMath.Ease ease = PluginTweenMath.Ease.linear;
    float delay;
    float elapsed;
    bool hasFrom;
    bool fromIsVector;
    float fromF;
    Vector3 fromV;

    bool started;
    bool instantApplied;
    float startF;
    Vector3 startV;
    Color startC;
    float appliedAngle;

    internal LTDescr(GameObject go, Kind kind, float time)
    {
        this.go = go;
        this.kind = kind;
        this.time = time;
    }

    /// <summary>Sets the easing curve. Loop-type values and animationCurve ease linearly.</summary>
    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = PluginTweenMath.FromLeanTween(easeType);
        return this;
    }

    /// <summary>Start value for a float tween (alpha, single-axis move, Z angle).</summary>
    public LTDescr setFrom(float from)
    {
        hasFrom = true;
        fromIsVector = false;
        fromF = from;
        fromV = new Vector3(from, from, from);
        return this;
    }

    /// <summary>Start value for a vector tween (scale, move).</summary>
    public LTDescr setFrom(Vector3 from)
    {
        hasFrom = true;
        fromIsVector = true;
        fromV = from;
        fromF = from.x;
        return this;
    }

    /// <summary>Seconds to wait before the tween starts; the start value is read then.</summary>
    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        if (delay > 0f && instantApplied && !removed)
        {
            // The end value was applied at creation because the duration is tiny; put the
            // start value back so the change happens after the delay instead.
            Restore();
            instantApplied = false;
            started = false;
        }
        return this;
    }

    /// <summary>Sets the completion callback (replaces the onComplete field).</summary>
    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    /// <summary>Called every tick with the current value (the eased ratio for vector tweens).</summary>
    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        this.onUpdate = onUpdate;
        return this;
    }

    internal bool IsInstant => time <= LeanTween.InstantTime;

    /// <summary>Applies the end value immediately (tiny durations).</summary>
    internal void ApplyInstant()
    {
        Begin();
        Apply(PluginTweenMath.Evaluate(ease, 1f));
        instantApplied = true;
    }

    /// <summary>Advances by dt seconds; returns true when the tween has finished.</summary>
    internal bool Tick(float dt)
    {
        if (instantApplied)
            return true;
        if (!started)
        {
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f)
                    return false;
                dt = -delay; // time left over in this frame after the delay ran out
                delay = 0f;
            }
            Begin();
            if (IsInstant)
            {
                Apply(PluginTweenMath.Evaluate(ease, 1f));
                onUpdate?.Invoke(CurrentValue(1f));
                return true;
            }
        }

        elapsed += dt;
        if (elapsed >= time)
        {
            float e = PluginTweenMath.Evaluate(ease, 1f);
            Apply(e);
            onUpdate?.Invoke(CurrentValue(e));
            return true;
        }
        float eased = PluginTweenMath.Evaluate(ease, elapsed / time);
        Apply(eased);
        onUpdate?.Invoke(CurrentValue(eased));
        return false;
    }

    /// <summary>Reads the start value (or takes the "from" value) when the tween starts.</summary>
    void Begin()
    {
        started = true;
        Transform t = go.transform;
        switch (kind)
        {
            case Kind.Alpha:
                startF = hasFrom ? fromF : LeanTween.ReadColor(go).a;
                break;
            case Kind.Color:
                startC = LeanTween.ReadColor(go);
                if (hasFrom)
                    startC.a = fromF; // a float "from" on a colour tween is taken as alpha
                break;
            case Kind.Scale:
                startV = hasFrom ? fromV : t.localScale;
                break;
            case Kind.Move:
                startV = hasFrom ? fromV : t.position;
                break;
            case Kind.MoveLocal:
                startV = hasFrom ? fromV : t.localPosition;
                break;
            case Kind.MoveX:
                startF = hasFrom ? fromF : t.position.x;
                break;
            case Kind.MoveY:
                startF = hasFrom ? (fromIsVector ? fromV.y : fromF) : t.position.y;
                break;
            case Kind.MoveLocalX:
                startF = hasFrom ? fromF : t.localPosition.x;
                break;
            case Kind.MoveLocalY:
                startF = hasFrom ? (fromIsVector ? fromV.y : fromF) : t.localPosition.y;
                break;
            case Kind.RotateZ:
                startF = hasFrom ? (fromIsVector ? fromV.z : fromF) : t.localEulerAngles.z;
                break;
            case Kind.RotateAround:
                appliedAngle = 0f;
                break;
            case Kind.MoveBezier:
            case Kind.MoveSpline:
                startV = t.position; // only used to undo an instant apply (see setDelay)
                break;
        }
    }

    /// <summary>Sets the tweened property for an eased ratio (0 = start, 1 = end).</summary>
    void Apply(float e)
    {
        Transform t = go.transform;
        switch (kind)
        {
            case Kind.Alpha:
                LeanTween.WriteAlpha(go, PluginTweenMath.Lerp(startF, toF, e));
                break;
            case Kind.Color:
                LeanTween.WriteColor(go, PluginTweenMath.Lerp(startC, toC, e));
                break;
            case Kind.Scale:
                t.localScale = PluginTweenMath.Lerp(startV, toV, e);
                break;
            case Kind.Move:
                t.position = PluginTweenMath.Lerp(startV, toV, e);
                break;
            case Kind.MoveLocal:
                t.localPosition = PluginTweenMath.Lerp(startV, toV, e);
                break;
            case Kind.MoveX:
            {
                Vector3 p = t.position;
                p.x = PluginTweenMath.Lerp(startF, toF, e);
                t.position = p;
                break;
            }
            case Kind.MoveY:
            {
                Vector3 p = t.position;
                p.y = PluginTweenMath.Lerp(startF, toF, e);
                t.position = p;
                break;
            }
            case Kind.MoveLocalX:
            {
                Vector3 p = t.localPosition;
                p.x = PluginTweenMath.Lerp(startF, toF, e);
                t.localPosition = p;
                break;
            }
            case Kind.MoveLocalY:
            {
                Vector3 p = t.localPosition;
                p.y = PluginTweenMath.Lerp(startF, toF, e);
                t.localPosition = p;
                break;
            }
            case Kind.RotateZ:
            {
                Vector3 r = t.localEulerAngles;
                r.z = PluginTweenMath.Lerp(startF, toF, e);
                t.localEulerAngles = r;
                break;
            }
            case Kind.RotateAround:
            {
                float angle = toF * e;
                float delta = angle - appliedAngle;
                if (delta != 0f)
                    t.RotateAround(t.position, toV, delta);
                appliedAngle = angle;
                break;
            }
            case Kind.MoveBezier:
            case Kind.MoveSpline:
                t.position = path.PointAt(e);
                break;
        }
    }

    /// <summary>Puts back the value read by Begin (undoes an instant apply).</summary>
    void Restore()
    {
        if (kind == Kind.MoveBezier || kind == Kind.MoveSpline)
            go.transform.position = startV;
        else
            Apply(0f);
    }

    float CurrentValue(float eased)
    {
        switch (kind)
        {
            case Kind.Alpha:
            case Kind.MoveX:
            case Kind.MoveY:
            case Kind.MoveLocalX:
            case Kind.MoveLocalY:
            case Kind.RotateZ:
                return PluginTweenMath.Lerp(startF, toF, eased);
            case Kind.RotateAround:
                return toF * eased;
            default:
                return eased;
        }
    }
}

/// <summary>
/// Static entry points of the tween engine. One instance lives on the hidden "~LeanTween"
/// GameObject and advances every tween from its Update.
/// </summary>
public class LeanTween : MonoBehaviour
{
    /// <summary>Durations at or below this are applied at once ("set now").</summary>
    internal const float InstantTime = 0.0011f;

    static readonly List<LTDescr> s_tweens = new List<LTDescr>();
    static LeanTween s_ticker;
    static int s_maxTweens = 400;

    /// <summary>Creates the ticking object now (the real plug-in sizes its pool here).</summary>
    public static void init()
    {
        init(s_maxTweens);
    }

    /// <summary>Creates the ticking object now; the size is recorded but not enforced.</summary>
    public static void init(int maxSimultaneousTweens)
    {
        if (maxSimultaneousTweens > s_maxTweens)
            s_maxTweens = maxSimultaneousTweens;
        EnsureTicker();
    }

    /// <summary>Fades the object's colour alpha to <paramref name="to"/>.</summary>
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.Alpha, time) { toF = to });
    }

    /// <summary>Tweens the object's colour (sprite colour, else material colour) to <paramref name="to"/>.</summary>
    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.Color, time) { toC = to });
    }

    /// <summary>Tweens localScale.</summary>
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.Scale, time) { toV = to });
    }

    /// <summary>Tweens the world position.</summary>
    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.Move, time) { toV = to });
    }

    /// <summary>
    /// Moves the world position along cubic Bézier curves given as groups of four points
    /// (start, control, control, end).
    /// </summary>
    public static LTDescr move(GameObject gameObject, Vector3[] to, float time)
    {
        var d = new LTDescr(gameObject, LTDescr.Kind.MoveBezier, time)
        {
            path = PluginTweenMath.Path.Bezier(to),
        };
        return Add(d);
    }

    /// <summary>Tweens the local position.</summary>
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.MoveLocal, time) { toV = to });
    }

    /// <summary>
    /// Moves the world position along a Catmull-Rom spline. The first and last points are only
    /// control points: the object travels from the second point to the second-to-last, at even
    /// speed.
    /// </summary>
    public static LTDescr moveSpline(GameObject gameObject, Vector3[] to, float time)
    {
        var d = new LTDescr(gameObject, LTDescr.Kind.MoveSpline, time)
        {
            path = PluginTweenMath.Path.SplineEndsAsControls(to),
        };
        return Add(d);
    }

    /// <summary>Tweens world position.x only.</summary>
    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.MoveX, time) { toF = to });
    }

    /// <summary>Tweens world position.y only.</summary>
    public static LTDescr moveY(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.MoveY, time) { toF = to });
    }

    /// <summary>Tweens localPosition.x only.</summary>
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.MoveLocalX, time) { toF = to });
    }

    /// <summary>Tweens localPosition.y only.</summary>
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.MoveLocalY, time) { toF = to });
    }

    /// <summary>
    /// Turns the object by <paramref name="add"/> degrees about <paramref name="axis"/> (world
    /// axis through the object's own position).
    /// </summary>
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.RotateAround, time) { toV = axis, toF = add });
    }

    /// <summary>Tweens localEulerAngles.z to <paramref name="to"/> degrees.</summary>
    public static LTDescr rotateZ(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.RotateZ, time) { toF = to });
    }

    /// <summary>Stops every tween on the object without calling onComplete.</summary>
    public static void cancel(GameObject gameObject)
    {
        bool any = false;
        foreach (LTDescr d in s_tweens)
        {
            if (!d.removed && ReferenceEquals(d.go, gameObject))
            {
                d.removed = true;
                any = true;
            }
        }
        if (any)
            s_tweens.RemoveAll(x => x.removed);
    }

    /// <summary>Stops every tween without calling onComplete.</summary>
    public static void cancelAll()
    {
        foreach (LTDescr d in s_tweens)
            d.removed = true;
        s_tweens.Clear();
    }

    /// <summary>True while the object has a tween that has not finished or been cancelled.</summary>
    public static bool isTweening(GameObject gameObject)
    {
        foreach (LTDescr d in s_tweens)
            if (!d.removed && ReferenceEquals(d.go, gameObject) && d.go != null)
                return true;
        return false;
    }

    static LTDescr Add(LTDescr d)
    {
        if (d.go == null)
        {
            // Nothing to animate: the returned descriptor can still be chained but never runs.
            Debug.LogWarning("LeanTween: tween requested on a missing GameObject; ignored.");
            d.removed = true;
            return d;
        }
        EnsureTicker();
        s_tweens.Add(d);
        if (d.IsInstant)
            d.ApplyInstant();
        return d;
    }

    static void EnsureTicker()
    {
        if (s_ticker != null)
            return;
        var host = new GameObject("~LeanTween");
        DontDestroyOnLoad(host);
        s_ticker = host.AddComponent<LeanTween>();
    }

    void Awake()
    {
        if (s_ticker == null)
            s_ticker = this;
    }

    void Update()
    {
        if (this != s_ticker)
            return;
        Advance(Time.deltaTime);
    }

    /// <summary>Advances every tween by dt seconds (one frame).</summary>
    internal static void Advance(float dt)
    {
        if (s_tweens.Count == 0)
            return;
        // Iterate over a copy: completions may start or cancel tweens.
        LTDescr[] snapshot = s_tweens.ToArray();
        try
        {
            foreach (LTDescr d in snapshot)
            {
                if (d.removed)
                    continue;
                if (d.go == null)
                {
                    d.removed = true; // object destroyed: drop silently
                    continue;
                }
                if (!d.Tick(dt))
                    continue;
                d.removed = true;
                d.onComplete?.Invoke();
            }
        }
        finally
        {
            s_tweens.RemoveAll(x => x.removed);
        }
    }

    // ----- colour helpers shared by alpha and color -----

    /// <summary>The colour a colour tween starts from: sprite colour, else material colour, else text colour.</summary>
    internal static Color ReadColor(GameObject go)
    {
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        if (sr != null)
            return sr.color;
        Renderer r = go.GetComponent<Renderer>();
        if (r != null && r.material != null)
            return r.material.color;
        TextMesh tm = go.GetComponent<TextMesh>();
        if (tm != null)
            return tm.color;
        return Color.white;
    }

    internal static void WriteAlpha(GameObject go, float a)
    {
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            Color c = sr.color;
            c.a = a;
            sr.color = c;
        }
        else
        {
            Renderer r = go.GetComponent<Renderer>();
            if (r != null && r.material != null)
            {
                Color c = r.material.color;
                c.a = a;
                r.material.color = c;
            }
        }
        TextMesh tm = go.GetComponent<TextMesh>();
        if (tm != null)
        {
            Color c = tm.color;
            c.a = a;
            tm.color = c;
        }
    }

    internal static void WriteColor(GameObject go, Color value)
    {
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.color = value;
        }
        else
        {
            Renderer r = go.GetComponent<Renderer>();
            if (r != null && r.material != null)
                r.material.color = value;
        }
        TextMesh tm = go.GetComponent<TextMesh>();
        if (tm != null)
            tm.color = value;
    }
}

/// <summary>
/// Easing curves and motion paths shared by the LeanTween and iTween stand-ins.
/// The curves are the common textbook formulas; each maps 0 to 0 and 1 to 1 (punch returns
/// to 0).
/// </summary>
internal static class PluginTweenMath
{
    internal enum Ease
    {
        linear,
        easeInQuad, easeOutQuad, easeInOutQuad,
        easeInCubic, easeOutCubic, easeInOutCubic,
        easeInQuart, easeOutQuart, easeInOutQuart,
        easeInQuint, easeOutQuint, easeInOutQuint,
        easeInSine, easeOutSine, easeInOutSine,
        easeInExpo, easeOutExpo, easeInOutExpo,
        easeInCirc, easeOutCirc, easeInOutCirc,
        easeInBounce, easeOutBounce, easeInOutBounce,
        easeInBack, easeOutBack, easeInOutBack,
        easeInElastic, easeOutElastic, easeInOutElastic,
        spring,
        punch,
    }

    internal static Ease FromLeanTween(LeanTweenType t)
    {
        // The names of the curves match; loop types, notUsed and animationCurve are linear here.
        return Enum.TryParse(t.ToString(), out Ease e) ? e : Ease.linear;
    }

    internal static Ease FromITween(iTween.EaseType t)
    {
        switch (t)
        {
            case iTween.EaseType.bounce: return Ease.easeOutBounce;
            case iTween.EaseType.elastic: return Ease.easeOutElastic;
            default: return Enum.TryParse(t.ToString(), out Ease e) ? e : Ease.linear;
        }
    }

    internal static float Evaluate(Ease ease, float t)
    {
        if (t <= 0f)
            return 0f;
        if (t >= 1f)
            return ease == Ease.punch ? 0f : 1f;
        const float Pi = (float)Math.PI;
        const float Back = 1.70158f;
        switch (ease)
        {
            case Ease.linear: return t;
            case Ease.easeInQuad: return t * t;
            case Ease.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case Ease.easeInOutQuad: return InOut(t, 2);
            case Ease.easeInCubic: return t * t * t;
            case Ease.easeOutCubic: return 1f - Pow(1f - t, 3);
            case Ease.easeInOutCubic: return InOut(t, 3);
            case Ease.easeInQuart: return Pow(t, 4);
            case Ease.easeOutQuart: return 1f - Pow(1f - t, 4);
            case Ease.easeInOutQuart: return InOut(t, 4);
            case Ease.easeInQuint: return Pow(t, 5);
            case Ease.easeOutQuint: return 1f - Pow(1f - t, 5);
            case Ease.easeInOutQuint: return InOut(t, 5);
            case Ease.easeInSine: return 1f - (float)Math.Cos(t * Pi / 2f);
            case Ease.easeOutSine: return (float)Math.Sin(t * Pi / 2f);
            case Ease.easeInOutSine: return -((float)Math.Cos(Pi * t) - 1f) / 2f;
            case Ease.easeInExpo: return (float)Math.Pow(2, 10 * t - 10);
            case Ease.easeOutExpo: return 1f - (float)Math.Pow(2, -10 * t);
            case Ease.easeInOutExpo:
                return t < 0.5f
                    ? (float)Math.Pow(2, 20 * t - 10) / 2f
                    : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
            case Ease.easeInCirc: return 1f - (float)Math.Sqrt(1f - t * t);
            case Ease.easeOutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
            case Ease.easeInOutCirc:
                return t < 0.5f
                    ? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f
                    : ((float)Math.Sqrt(1f - Pow(-2f * t + 2f, 2)) + 1f) / 2f;
            case Ease.easeOutBounce: return BounceOut(t);
            case Ease.easeInBounce: return 1f - BounceOut(1f - t);
            case Ease.easeInOutBounce:
                return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
            case Ease.easeInBack: return (Back + 1f) * t * t * t - Back * t * t;
            case Ease.easeOutBack:
            {
                float u = t - 1f;
                return 1f + (Back + 1f) * u * u * u + Back * u * u;
            }
            case Ease.easeInOutBack:
            {
                const float c = Back * 1.525f;
                return t < 0.5f
                    ? (Pow(2f * t, 2) * ((c + 1f) * 2f * t - c)) / 2f
                    : (Pow(2f * t - 2f, 2) * ((c + 1f) * (t * 2f - 2f) + c) + 2f) / 2f;
            }
            case Ease.easeInElastic:
                return -(float)Math.Pow(2, 10 * t - 10) * (float)Math.Sin((t * 10f - 10.75f) * (2f * Pi / 3f));
            case Ease.easeOutElastic:
                return (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * 10f - 0.75f) * (2f * Pi / 3f)) + 1f;
            case Ease.easeInOutElastic:
            {
                float s = (float)Math.Sin((20f * t - 11.125f) * (2f * Pi / 4.5f));
                return t < 0.5f
                    ? -((float)Math.Pow(2, 20 * t - 10) * s) / 2f
                    : ((float)Math.Pow(2, -20 * t + 10) * s) / 2f + 1f;
            }
            case Ease.spring:
                // Damped oscillation that overshoots and settles exactly on 1 at t = 1.
                return 1f - (float)Math.Exp(-6f * t) * (float)Math.Cos(4.5f * Pi * t);
            case Ease.punch:
                // Out and back: a decaying wobble that ends where it started.
                return (float)Math.Sin(3f * Pi * t) * (1f - t);
            default:
                return t;
        }
    }

    static float Pow(float x, int n)
    {
        float r = 1f;
        for (int i = 0; i < n; i++)
            r *= x;
        return r;
    }

    static float InOut(float t, int n)
    {
        return t < 0.5f
            ? Pow(2f, n - 1) * Pow(t, n)
            : 1f - Pow(-2f * t + 2f, n) / 2f;
    }

    static float BounceOut(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d)
            return n * t * t;
        if (t < 2f / d)
        {
            t -= 1.5f / d;
            return n * t * t + 0.75f;
        }
        if (t < 2.5f / d)
        {
            t -= 2.25f / d;
            return n * t * t + 0.9375f;
        }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }

    internal static float Lerp(float a, float b, float t) => a + (b - a) * t;

    internal static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
        return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }

    internal static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    static Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    static Vector3 Sub(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    static Vector3 Mul(Vector3 a, float s) => new Vector3(a.x * s, a.y * s, a.z * s);

    static float Distance(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
        return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }

    /// <summary>Point on the Catmull-Rom segment from p1 to p2 (p0 and p3 shape it).</summary>
    static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float t2 = t * t, t3 = t2 * t;
        Vector3 r = Mul(p1, 2f);
        r = Add(r, Mul(Sub(p2, p0), t));
        r = Add(r, Mul(Add(Sub(Mul(p0, 2f), Mul(p1, 5f)), Sub(Mul(p2, 4f), p3)), t2));
        r = Add(r, Mul(Add(Sub(Mul(p1, 3f), p0), Sub(p3, Mul(p2, 3f))), t3));
        return Mul(r, 0.5f);
    }

    static Vector3 BezierPoint(Vector3 p0, Vector3 c1, Vector3 c2, Vector3 p1, float t)
    {
        float u = 1f - t;
        Vector3 r = Mul(p0, u * u * u);
        r = Add(r, Mul(c1, 3f * u * u * t));
        r = Add(r, Mul(c2, 3f * u * t * t));
        return Add(r, Mul(p1, t * t * t));
    }

    /// <summary>
    /// A path made of segments (Bézier or Catmull-Rom), sampled either evenly per segment or at
    /// even speed along its length.
    /// </summary>
    internal sealed class Path
    {
        readonly Vector3[] pts;
        readonly bool bezier;
        readonly int segments;
        // Arc-length table (even speed): parameter in [0, segments] and cumulative length.
        float[] tableParam;
        float[] tableLength;

        Path(Vector3[] pts, bool bezier, int segments, bool evenSpeed)
        {
            this.pts = pts;
            this.bezier = bezier;
            this.segments = segments;
            if (evenSpeed)
                BuildTable();
        }

        /// <summary>Groups of four points: start, control, control, end (repeated for longer paths).</summary>
        internal static Path Bezier(Vector3[] points)
        {
            var list = new List<Vector3>(points ?? new Vector3[0]);
            if (list.Count == 0)
                list.Add(Vector3.zero);
            while (list.Count < 4 || list.Count % 4 != 0)
                list.Add(list[list.Count - 1]);
            return new Path(list.ToArray(), true, list.Count / 4, false);
        }

        /// <summary>Catmull-Rom where the first and last points only steer the ends (LeanTween).</summary>
        internal static Path SplineEndsAsControls(Vector3[] points)
        {
            var list = new List<Vector3>(points ?? new Vector3[0]);
            if (list.Count == 0)
                list.Add(Vector3.zero);
            if (list.Count < 4)
            {
                // Too short to hold control points: repeat the ends so the curve runs through all.
                list.Insert(0, list[0]);
                list.Add(list[list.Count - 1]);
                while (list.Count < 4)
                    list.Add(list[list.Count - 1]);
            }
            return new Path(list.ToArray(), false, list.Count - 3, true);
        }

        /// <summary>Catmull-Rom through every point, evenly timed per segment (iTween).</summary>
        internal static Path SplineThroughAll(IList<Vector3> points)
        {
            var list = new List<Vector3>(points);
            if (list.Count == 0)
                list.Add(Vector3.zero);
            if (list.Count == 1)
                list.Add(list[0]);
            Vector3 first = Sub(Mul(list[0], 2f), list[1]);
            Vector3 last = Sub(Mul(list[list.Count - 1], 2f), list[list.Count - 2]);
            list.Insert(0, first);
            list.Add(last);
            return new Path(list.ToArray(), false, list.Count - 3, false);
        }

        Vector3 Segment(int i, float t)
        {
            if (bezier)
                return BezierPoint(pts[4 * i], pts[4 * i + 1], pts[4 * i + 2], pts[4 * i + 3], t);
            return CatmullRom(pts[i], pts[i + 1], pts[i + 2], pts[i + 3], t);
        }

        Vector3 AtParam(float s)
        {
            if (s <= 0f)
                return Segment(0, 0f);
            if (s >= segments)
                return Segment(segments - 1, 1f);
            int i = (int)s;
            return Segment(i, s - i);
        }

        void BuildTable()
        {
            const int StepsPerSegment = 24;
            int n = segments * StepsPerSegment;
            tableParam = new float[n + 1];
            tableLength = new float[n + 1];
            Vector3 prev = AtParam(0f);
            for (int k = 1; k <= n; k++)
            {
                float s = (float)k / StepsPerSegment;
                Vector3 p = AtParam(s);
                tableParam[k] = s;
                tableLength[k] = tableLength[k - 1] + Distance(prev, p);
                prev = p;
            }
        }

        /// <summary>Position at ratio u (0 = start of path, 1 = end).</summary>
        internal Vector3 PointAt(float u)
        {
            if (tableLength == null || tableLength[tableLength.Length - 1] <= 0f)
                return AtParam(u * segments);
            if (u <= 0f)
                return AtParam(0f);
            if (u >= 1f)
                return AtParam(segments);
            float target = u * tableLength[tableLength.Length - 1];
            int lo = 0, hi = tableLength.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (tableLength[mid] < target)
                    lo = mid;
                else
                    hi = mid;
            }
            float span = tableLength[hi] - tableLength[lo];
            float f = span > 0f ? (target - tableLength[lo]) / span : 0f;
            return AtParam(tableParam[lo] + (tableParam[hi] - tableParam[lo]) * f);
        }
    }
}
