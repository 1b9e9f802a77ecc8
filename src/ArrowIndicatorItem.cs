/*
 * Fades a pair of left and right NGUI arrow sprites in and out through their TweenAlpha
 * components, keeping a separate state for each side. UpdateArrow is the only public entry point.
 * It first initializes both arrows to fully transparent, then asks each side to show or hide.
 * Showing plays a 0.23 s fade to full alpha and, when enableLoopAlpha is set, chains a one-shot
 * callback that switches to an endless 1 s ping-pong toward 0.5 alpha. Hiding clears that callback
 * and fades to zero.
 */
using UnityEngine;

public class ArrowIndicatorItem : MonoBehaviour {

    public TweenAlpha arrowLeftSprite;
    public TweenAlpha arrowRightSprite;
    /// <summary>
    /// Guards Init so the zero-alpha reset runs once, whether Start or an earlier UpdateArrow call
    /// gets there first.
    /// </summary>
    bool isInited;
    public bool enableLoopAlpha = true;

    ArrowState arrowLeftState = ArrowState.hidding;
    ArrowState arrowRightState = ArrowState.hidding;

	// Use this for initialization
	void Start () {
        Init();
	}

    void Init()
    {
        if (!isInited)
        {
            arrowLeftSprite.value = 0f;
            arrowRightSprite.value = 0f;
            arrowRightSprite.GetComponent<UISprite>().alpha = 0f;
            arrowLeftSprite.GetComponent<UISprite>().alpha = 0f;
            arrowLeftState = ArrowState.hidding;
            arrowRightState = ArrowState.hidding;
            isInited = true;
        }
    }


    public void UpdateArrow(bool showLeft, bool showRight)
    {
        Init();
        if (showLeft)
        {
            ShowArrowLeft();
        }
        else
        {
            HideArrowLeft();
        }

        if (showRight)
        {
            ShowArrowRight();
        }
        else
        {
            HideArrowRight();
        }
    }


    void HideArrowLeft()
    {
        // Hiding an arrow that is already hidden does nothing; from the showing or loop state it
        // fades out.
        if(arrowLeftState == ArrowState.hidding){ return; }
        arrowLeftSprite.enabled = false;
        arrowLeftSprite.to = 0f;
        arrowLeftSprite.duration = 0.23f;
        arrowLeftSprite.style = UITweener.Style.Once;
        // Clearing onFinished drops a pending LoopArrowLeft callback, so a show that is
        // interrupted by a hide does not go on to start the ping-pong.
        arrowLeftSprite.onFinished.Clear();
        arrowLeftSprite.enabled = true;
        arrowLeftSprite.PlayForward();
        arrowLeftState = ArrowState.hidding;
    }


    void HideArrowRight()
    {
        if (arrowRightState == ArrowState.hidding) { return; }
        arrowRightSprite.enabled = false;
        arrowRightSprite.to = 0f;
        arrowRightSprite.duration = 0.23f;
        arrowRightSprite.style = UITweener.Style.Once;
        arrowRightSprite.onFinished.Clear();
        arrowRightSprite.enabled = true;
        arrowRightSprite.PlayForward();
        arrowRightState = ArrowState.hidding;
    }

    void ShowArrowLeft()
    {
        // Only a hidden arrow starts the fade-in, so repeated show requests while showing or
        // looping do not restart the tween.
        if (arrowLeftState != ArrowState.hidding) { return; }
        arrowLeftSprite.enabled = false;
        arrowLeftSprite.to = 1f;
        arrowLeftSprite.duration = 0.23f;
        arrowLeftSprite.style = UITweener.Style.Once;
        if (enableLoopAlpha)
        {
            // Registered as one-shot, so the callback fires once at the end of the fade-in and is
            // then removed.
            EventDelegate.Add(arrowLeftSprite.onFinished, LoopArrowLeft, true);
        }
        arrowLeftSprite.enabled = true;
        arrowLeftSprite.PlayForward();
        arrowLeftState = ArrowState.showing;
    }

    void ShowArrowRight()
    {
        if (arrowRightState != ArrowState.hidding) { return; }
        arrowRightSprite.enabled = false;
        arrowRightSprite.to = 1f;
        arrowRightSprite.duration = 0.23f;
        arrowRightSprite.style = UITweener.Style.Once;
        if (enableLoopAlpha)
        {
            EventDelegate.Add(arrowRightSprite.onFinished, LoopArrowRight, true);
        }
        arrowRightSprite.enabled = true;
        arrowRightSprite.PlayForward();
        arrowRightState = ArrowState.showing;
    }

    void LoopArrowLeft()
    {
        // The loop is entered at most once per show; after that the PingPong tween runs with no
        // callbacks, because onFinished is cleared.
        if(arrowLeftState == ArrowState.loop){ return; }
        TweenAlpha tweenAlpha = arrowLeftSprite;
        tweenAlpha.to = 0.5f;
        tweenAlpha.duration = 1f;
        tweenAlpha.style = UITweener.Style.PingPong;
        tweenAlpha.onFinished.Clear();
        tweenAlpha.enabled = true;
        tweenAlpha.PlayForward();
        arrowLeftState = ArrowState.loop;
    }

    void LoopArrowRight()
    {
        if (arrowRightState == ArrowState.loop) { return; }
        TweenAlpha tweenAlpha = arrowRightSprite;
        tweenAlpha.to = 0.5f;
        tweenAlpha.duration = 1f;
        tweenAlpha.style = UITweener.Style.PingPong;
        tweenAlpha.onFinished.Clear();
        tweenAlpha.enabled = true;
        tweenAlpha.PlayForward();
        arrowRightState = ArrowState.loop;
    }
}
