// Stand-in for the LeanTween tweening plug-in: moves, turns, scales and fades objects over the
// engine stand-in's frames (UnityEngine.Player.Updated, Time.deltaTime) with the named easings.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;

public enum LeanTweenType { linear, easeInBack, easeOutBack, easeInExpo, easeOutExpo, easeOutElastic, easeSpring }

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return Start(gameObject, LTDescr.Kind.Move, to, time); }
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return Start(gameObject, LTDescr.Kind.MoveLocal, to, time); }
    public static LTDescr moveX(GameObject gameObject, float to, float time) { return Start(gameObject, LTDescr.Kind.MoveX, new Vector3(to, 0, 0), time); }
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) { return Start(gameObject, LTDescr.Kind.MoveLocalX, new Vector3(to, 0, 0), time); }
    public static LTDescr moveY(GameObject gameObject, float to, float time) { return Start(gameObject, LTDescr.Kind.MoveY, new Vector3(0, to, 0), time); }
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) { return Start(gameObject, LTDescr.Kind.RotateZ, new Vector3(0, 0, to), time); }
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return Start(gameObject, LTDescr.Kind.Scale, to, time); }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        var d = Start(canvasGroup.gameObject, LTDescr.Kind.Alpha, new Vector3(to, 0, 0), time);
        d.group = canvasGroup;
        return d;
    }

    /// <summary>Stops the object's tweens where they are, without their onComplete.</summary>
    public static void cancel(GameObject gameObject)
    {
        foreach (var d in tweens.ToArray())
            if (d.target == gameObject) { d.done = true; tweens.Remove(d); }
    }

    static LTDescr Start(GameObject gameObject, LTDescr.Kind kind, Vector3 to, float time)
    {
        if (gameObject == null) throw new ArgumentNullException("gameObject");
        // Attached anew each time: exactly once, whatever became of the engine's subscribers.
        Player.Updated -= Tick;
        Player.Updated += Tick;
        var d = new LTDescr { target = gameObject, kind = kind, to = to, time = time, startTime = Time.time };
        tweens.Add(d);
        return d;
    }

    static void Tick()
    {
        var errors = new List<Exception>();
        foreach (var d in tweens.ToArray())
        {
            if (d.done) continue;
            if (d.target == null || (d.kind == LTDescr.Kind.Alpha && d.group == null)) { d.done = true; tweens.Remove(d); continue; }
            if (!d.Advance()) continue;
            d.done = true;
            tweens.Remove(d);
            if (d.onComplete == null) continue;
            // A failing callback does not hold up the other tweens; its error is reported after them.
            try { d.onComplete(); }
            catch (Exception e) { errors.Add(e); }
        }
        if (errors.Count == 1) ExceptionDispatchInfo.Capture(errors[0]).Throw();
        if (errors.Count > 1) throw new AggregateException(errors);
    }
}

public class LTDescr
{
    internal enum Kind { Move, MoveLocal, MoveX, MoveLocalX, MoveY, RotateZ, Scale, Alpha }

    internal GameObject target;
    internal CanvasGroup group;
    internal Kind kind;
    internal Vector3 from, to;
    internal float time, delay, startTime;
    internal bool started, done;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action onComplete;

    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setEaseInBack() { return setEase(LeanTweenType.easeInBack); }
    public LTDescr setEaseInExpo() { return setEase(LeanTweenType.easeInExpo); }
    public LTDescr setEaseLinear() { return setEase(LeanTweenType.linear); }
    public LTDescr setEaseOutBack() { return setEase(LeanTweenType.easeOutBack); }
    public LTDescr setEaseOutElastic() { return setEase(LeanTweenType.easeOutElastic); }
    public LTDescr setEaseOutExpo() { return setEase(LeanTweenType.easeOutExpo); }
    public LTDescr setEaseSpring() { return setEase(LeanTweenType.easeSpring); }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    /// <summary>Sets the value for the game time passed since the tween was made (the frames'
    /// Time.deltaTime steps); true once it has reached the target.</summary>
    internal bool Advance()
    {
        const float epsilon = 1e-4f;
        float passed = Time.time - startTime;
        if (passed < delay - epsilon) return false;
        if (!started) { from = Read(); started = true; }
        float run = passed - delay;
        if (run >= time - epsilon) { Write(to); return true; }
        Write(from + (to - from) * Ease(ease, Math.Max(0, run) / time));
        return false;
    }

    Vector3 Read()
    {
        Transform tr = target.transform;
        switch (kind)
        {
            case Kind.Move: return tr.position;
            case Kind.MoveLocal: return tr.localPosition;
            case Kind.MoveX: return new Vector3(tr.position.x, 0, 0);
            case Kind.MoveLocalX: return new Vector3(tr.localPosition.x, 0, 0);
            case Kind.MoveY: return new Vector3(0, tr.position.y, 0);
            case Kind.RotateZ: return new Vector3(0, 0, tr.localEulerAngles.z);
            case Kind.Scale: return tr.localScale;
            default: return new Vector3(group.alpha, 0, 0);
        }
    }

    void Write(Vector3 v)
    {
        Transform tr = target.transform;
        Vector3 p;
        switch (kind)
        {
            case Kind.Move: tr.position = v; break;
            case Kind.MoveLocal: tr.localPosition = v; break;
            case Kind.MoveX: p = tr.position; p.x = v.x; tr.position = p; break;
            case Kind.MoveLocalX: p = tr.localPosition; p.x = v.x; tr.localPosition = p; break;
            case Kind.MoveY: p = tr.position; p.y = v.y; tr.position = p; break;
            case Kind.RotateZ: p = tr.localEulerAngles; p.z = v.z; tr.localEulerAngles = p; break;
            case Kind.Scale: tr.localScale = v; break;
            default: group.alpha = v.x; break;
        }
    }

    /// <summary>The eased fraction of the way at time fraction t (0..1).</summary>
    static float Ease(LeanTweenType type, float t)
    {
        // The easeSpring curve below is not LeanTween's spring formula, so its values between the
        // ends differ from the plug-in's. Both reach 1 at t = 1.
        const double s = 1.70158;
        double x = t;
        switch (type)
        {
            case LeanTweenType.easeInBack: return (float)(x * x * ((s + 1) * x - s));
            case LeanTweenType.easeOutBack: x -= 1; return (float)(x * x * ((s + 1) * x + s) + 1);
            case LeanTweenType.easeInExpo: return x <= 0 ? 0 : (float)Math.Pow(2, 10 * (x - 1));
            case LeanTweenType.easeOutExpo: return (float)(1 - Math.Pow(2, -10 * x));
            case LeanTweenType.easeOutElastic:
                const double p = 0.3;
                return x <= 0 ? 0 : (float)(Math.Pow(2, -10 * x) * Math.Sin((x - p / 4) * (2 * Math.PI) / p) + 1);
            // A damped spring: overshoots and settles on the target, the swings dying out by the end.
            case LeanTweenType.easeSpring: return (float)(1 - Math.Cos(x * Math.PI * 4.5) * Math.Pow(1 - x, 2.2));
            default: return t;
        }
    }
}
