using UnityEngine;

/// <summary>
/// Base of the full-screen pages. A page is its component's own object: showing it activates the
/// object and puts the page on top of UISystem's page stack, hiding it does the opposite.
/// </summary>
public class BaseUI : MonoBehaviour
{
    public GameObject pageGameObject
    {
        get { return gameObject; }
    }

    public bool IsVisible
    {
        get { return gameObject.activeSelf; }
    }

    public virtual void SetPageVisible(bool visible, int popStackCount = 0, int changeVisibleCount = 0)
    {
        gameObject.SetActive(visible);
        UISystem.Instance.pageStack.Remove(this);
        if (visible)
        {
            UISystem.Instance.pageStack.Add(this);
        }
    }
}
