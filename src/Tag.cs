using UnityEngine;

/// <summary>
/// A number carried by a clicked object, such as a gate button's gate id.
/// </summary>
public class Tag : MonoBehaviour
{
    public int intValue;
}
