/*
 * Static shortcuts to IWAudioManager.Instance, so the first call creates the manager if none
 * exists.
 */
using UnityEngine;

namespace Delta.Sound {
  public class IWSound{
    public static void PlaySe(string filename, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null) {
      // Uses the no-fade overload. The route still comes from the prefab's mixer group, so only
      // SE-routed prefabs are pooled.
      IWAudioManager.Instance.PlaySound(filename, audioBeforePlaying, audioPlayEnd);
    }

    // Play background audio clip by name.
    public static void PlayBgm(string filename, float fadeTime, float fadeWaitTime = 0f, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null) {
      // Stops the current BGM at once before starting the new one, since PlaySound itself does not
      // replace CurrentBGM.
      IWAudioManager.Instance.StopPlayingBgm();
      IWAudioManager.Instance.PlaySound(filename, fadeTime, fadeWaitTime, audioBeforePlaying, audioPlayEnd);
    }

    // Replace background audio clip by name.
    public static void PlayBgmWithCrossfade(string filename, float fadeTime, float fadeWaitTime = 0f, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null) {
      IWAudioManager.Instance.ChangePlayingBGM(filename, fadeTime, fadeWaitTime, audioBeforePlaying, audioPlayEnd);
    }

    public static void StopBgm(float fadeTime = 0f) {
      // With the default fadeTime of 0 the fade loop is skipped, so the BGM stops at once.
      IWAudioManager.Instance.StopPlayingBgmWithFadeOut(fadeTime);
    }

    // Set AudioMixerGroup Pitch value.
    public static void SetMixerPitch(AudioType type, float fv) {
      IWAudioManager.Instance.SetMixerPitch(type, fv);
    }

    // Set AudioMixerGroup volume value.
    public static void SetMixerVolume(AudioType type, float fv) {
      IWAudioManager.Instance.SetMixerVolume(type, fv);

      // update portal video new volume
      if(type == AudioType.MASTER) {
        // VideoSelector gets the linear value, not the decibel value the manager keeps in
        // MasterVolume.
        Delta.Ui.World.VideoSelector.MasterVolume = fv;
      }
    }

    public static float GetMixerPitch(AudioType type) {
      return IWAudioManager.Instance.GetMixerPitch(type);
    }

    public static float GetMixerVolume(AudioType type) {
      return IWAudioManager.Instance.GetMixerVolume(type);
    }
  }
}
