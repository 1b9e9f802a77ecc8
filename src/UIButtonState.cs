using UnityEngine;

/// <summary>
/// Pressed state of a button (the renderer draws the pressed look while Press is true).
/// </summary>
public class UIButtonState : MonoBehaviour
{
    public bool Press { get; set; }
}
