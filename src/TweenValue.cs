using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens a plain number from "from" to "to"; onUpdate runs on every sample with
/// UITweener.current set to this tween.
/// </summary>
public class TweenValue : UITweener
{
    public float from;
    public float to;
    public List<EventDelegate> onUpdate = new List<EventDelegate>();

    private float mValue;

    public float value
    {
        get { return mValue; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        mValue = from + (to - from) * factor;
        UITweener before = current;
        current = this;
        EventDelegate.Execute(onUpdate);
        current = before;
    }

    public static TweenValue Begin(GameObject go, float duration, float to)
    {
        TweenValue tween = UITweener.Begin<TweenValue>(go, duration);
        tween.from = tween.value;
        tween.to = to;
        return tween;
    }
}
