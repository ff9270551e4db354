/*
 * Binds five volume sliders to five preference keys by position: keys[i] belongs to Sliders()[i].
 * Show loads the stored values before showing the panel. OnVolumeChanged saves and applies only
 * those that differ from what is stored.
 */
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Volume sliders (0 to 100) for the audio preferences.
/// </summary>
public class AudioControlsPanel : MenuPanel
{
    public Slider masterVolumeSlider;
    public Slider musicVolumeSlider;
    public Slider ambientVolumeSlider;
    public Slider soundEffectVolumeSlider;
    public Slider interfaceVolumeSlider;

    /// <summary>
    /// The order must match Sliders(), or a slider would read and write another channel's volume.
    /// </summary>
    static readonly string[] keys = {
        Preferences.PrefAudioMasterVolume, Preferences.PrefAudioMusicVolume, Preferences.PrefAudioAmbientSoundVolume,
        Preferences.PrefAudioSoundEffectVolume, Preferences.PrefAudioInterfaceVolume };

    Slider[] Sliders()
    {
        return new Slider[] { masterVolumeSlider, musicVolumeSlider, ambientVolumeSlider, soundEffectVolumeSlider, interfaceVolumeSlider };
    }

    public override void Show()
    {
        Slider[] sliders = Sliders();
        for (int i = 0; i < keys.Length; i++)
        {
            sliders[i].minValue = 0f;
            sliders[i].maxValue = 100f;
            // A key that was never stored reads as 100, full volume.
            sliders[i].value = PlayerPrefs.GetFloat(keys[i], 100f);
        }
        base.Show();
    }

    /// <summary>
    /// Stores and applies every slider that moved.
    /// </summary>
    public void OnVolumeChanged()
    {
        Slider[] sliders = Sliders();
        for (int i = 0; i < keys.Length; i++)
        {
            // Unmoved sliders equal their stored value, so they are neither rewritten nor applied
            // again.
            if (sliders[i].value != PlayerPrefs.GetFloat(keys[i], 100f))
            {
                PlayerPrefs.SetFloat(keys[i], sliders[i].value);
                Preferences.Apply(keys[i]);
            }
        }
    }

    public void OnBackPressed()
    {
        // Back leads to the Options button menu, not the game menu.
        Menu.Instance.basicMenu.ShowMenu(MenuFunction.Options);
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusiveDismissable;
    }
}
