/*
 * Loads clips by name from Resources under Sound/. Sound effects play as one-shots over anything
 * already playing, and the attack-city music replaces the source's clip. The shared instance is
 * created on first access if none exists yet.
 */
using UnityEngine;

/// <summary>
/// Plays the game's sounds (clips under Sound/) through its AudioSource.
/// </summary>
public class SoundSystem : MonoBehaviour
{
    private static SoundSystem instance;

    public static SoundSystem Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("SoundSystem").AddComponent<SoundSystem>();
            }
            return instance;
        }
    }

    public void PlayUISFX(sfxClipName clipName)
    {
        // A value of 0 plays nothing. Any other value loads the clip named after the enum member,
        // e.g. Sound/sfx_button_press.
        if (clipName != 0)
        {
            GetComponent<AudioSource>().PlayOneShot(Resources.Load<AudioClip>("Sound/" + clipName));
        }
    }

    public void PlayBgmAttackCityWar()
    {
        AudioSource source = GetComponent<AudioSource>();
        source.clip = Resources.Load<AudioClip>("Sound/bgm_attack_city_war");
        source.Play();
    }
}
