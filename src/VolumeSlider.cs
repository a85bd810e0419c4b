/*
 * Pushes the slider's initial value and every later value to master volume, so
 * SoundManager.instance must be set before Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class VolumeSlider : MonoBehaviour
{
    [SerializeField] private Slider slider;

    private void Start()
    {
        SoundManager.instance.ChangeMasterVolume(slider.value);
        slider.onValueChanged.AddListener(val => { SoundManager.instance.ChangeMasterVolume(val); });
    }
}
