/*
 * Keeps a single audio controller alive across scene loads, setting master volume and toggling the
 * music mute.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    [SerializeField] private AudioSource music = null;

    public static SoundManager instance;
    private void Awake()
    {
        // Later copies destroy themselves, so instance keeps the first one.
        if (instance)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject); 
        }
    }

    public void ChangeMasterVolume(float _value)
    {
        AudioListener.volume = _value;
    }

    public void MuteMusic()
    {
        music.mute = !music.mute;
    }
}
