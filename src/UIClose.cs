using UnityEngine;

/// <summary>
/// Close control of a window; it sits in the window and Close hides that window.
/// </summary>
public class UIClose : MonoBehaviour
{
    public void Close()
    {
        transform.parent.gameObject.SetActive(false);
    }
}
