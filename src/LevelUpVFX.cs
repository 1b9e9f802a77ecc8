using UnityEngine;

/// <summary>
/// The hero level-up effect; its object is shown and hidden.
/// </summary>
public class LevelUpVFX : MonoBehaviour
{
}
