using System;
using UnityEngine;

/// <summary>
/// Show animation: each time the object is enabled it grows from nothing to full size, then
/// raises Event_ShowEnd.
/// </summary>
public class UIAnimation : MonoBehaviour
{
    public event Action Event_ShowEnd;

    void OnEnable()
    {
        TweenScale tween = TweenScale.Begin(gameObject, 0.3f, Vector3.one);
        tween.from = Vector3.zero;
        EventDelegate.Add(tween.onFinished, ShowEnd, true);
    }

    void ShowEnd()
    {
        if (Event_ShowEnd != null)
        {
            Event_ShowEnd();
        }
    }
}
