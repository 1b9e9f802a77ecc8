// Stand-in for the NGUI library's tweens and event delegates, run on the engine clock.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
    public enum Style { Once, Loop, PingPong }

    // The tween whose onFinished delegates are running.
    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float duration = 1f;
    public float delay;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float factor;
    float start;
    // 1 forward, -1 backward, 0 not playing.
    int direction;

    public float tweenFactor { get { return factor; } }

    public void PlayForward()
    {
        Play(1);
        OnPlay();
    }

    public void PlayReverse()
    {
        Play(-1);
    }

    public void ResetToBeginning()
    {
        factor = direction < 0 ? 1f : 0f;
        Sample(factor, false);
    }

    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        // In this stub an object without the tween gives null here, and the next line throws.
        // NGUI's Begin adds the missing component instead.
        T tween = go.GetComponent<T>();
        tween.style = Style.Once;
        tween.duration = duration;
        tween.Play(1);
        return tween;
    }

    // A play starts over from its beginning.
    void Play(int dir)
    {
        // NGUI keeps the current factor on a play and only sets the direction, so a reversed tween
        // runs back from where it stands.
        direction = dir;
        factor = dir > 0 ? 0f : 1f;
        start = Time.time + delay;
        enabled = true;
    }

    void Update()
    {
        if (direction == 0 || Time.time < start) { return; }
        factor += direction * (duration > 0f ? Time.deltaTime / duration : 1f);
        if (style == Style.Loop)
        {
            factor -= Mathf.FloorToInt(factor);
        }
        else if (style == Style.PingPong && (factor > 1f || factor < 0f))
        {
            factor = factor > 1f ? 2f - factor : -factor;
            direction = -direction;
        }
        bool done = style == Style.Once && (factor >= 1f || factor <= 0f);
        factor = Mathf.Clamp01(factor);
        Sample(factor, done);
        if (done)
        {
            direction = 0;
            enabled = false;
            UITweener before = current;
            current = this;
            EventDelegate.Execute(onFinished);
            current = before;
        }
    }

    void Sample(float f, bool isFinished)
    {
        // These eases are quadratic and smoothstep curves, with no animation curve applied. NGUI
        // eases with sine curves and then evaluates its animation curve.
        float v = method == Method.EaseIn ? f * f : method == Method.EaseOut ? 1f - (1f - f) * (1f - f) : method == Method.EaseInOut ? f * f * (3f - 2f * f) : f;
        OnUpdate(v, isFinished);
    }

    protected virtual void OnPlay() { }

    protected abstract void OnUpdate(float factor, bool isFinished);
}

// Tweens the alpha of the widget on its object.
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    float mValue = 1f;

    public float value
    {
        get
        {
            UIWidget w = (UIWidget)gameObject.Find(typeof(UIWidget));
            return w ? w.alpha : mValue;
        }
        set
        {
            mValue = value;
            UIWidget w = (UIWidget)gameObject.Find(typeof(UIWidget));
            if (w) { w.alpha = value; }
        }
    }

    // Played forward, it goes from where the alpha is now to `to`.
    protected override void OnPlay()
    {
        // NGUI's TweenAlpha has no such step and tweens from its from field as set.
        from = value;
    }

    protected override void OnUpdate(float f, bool isFinished)
    {
        value = Mathf.Lerp(from, to, f);
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tween = Begin<TweenScale>(go, duration);
        tween.from = tween.value;
        tween.to = scale;
        return tween;
    }

    protected override void OnUpdate(float f, bool isFinished)
    {
        value = from + (to - from) * f;
    }
}

public class EventDelegate
{
    public delegate void Callback();

    public bool oneShot;
    Callback callback;

    public EventDelegate(Callback call)
    {
        callback = call;
    }

    public void Execute()
    {
        if (callback != null) { callback(); }
    }

    // A callback already in the list is not added twice.
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
    {
        EventDelegate d = list.Find(x => x.callback == callback);
        if (d == null)
        {
            d = new EventDelegate(callback) { oneShot = oneShot };
            list.Add(d);
        }
        return d;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        return list.RemoveAll(x => x.callback == callback) > 0;
    }

    // One-shot delegates leave the list before they run.
    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray())
        {
            if (d.oneShot) { list.Remove(d); }
            d.Execute();
        }
    }
}
