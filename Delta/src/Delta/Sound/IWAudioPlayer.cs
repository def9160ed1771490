/*
 * Wraps one AudioSource as a playable unit that registers with IWAudioManager while enabled. Play
 * and PlayOneShot start the CheckPlaying coroutine, which waits for the end of playback, calls the
 * end callback and, if PlayEndDestroy is set, pools or destroys the object. One fade runs at a
 * time through fadeCoroutine, and isFadeOutStopCancel lets a later Play keep a running fade-out
 * from stopping the source.
 */
using System.Collections;
using UnityEngine;

namespace Delta.Sound {

  [RequireComponent(typeof(AudioSource))]
  public class IWAudioPlayer : MonoBehaviour {
    /// <summary>
    /// Set from the manager's mixer lookup in Awake. RemoveAudio uses it to pool SE objects and
    /// destroy everything else.
    /// </summary>
    protected AudioType audioType = AudioType.Unknown;

    public AudioSource audioSource;
    protected string audioClipName;
    protected RefClipType refClipType;

    private float fadeTimer;
    private bool isFadeOutStopCancel;
    private bool isPaused;
    private Coroutine fadeCoroutine;

    /// <summary>
    /// The source's volume at Awake, used as the target of every fade-in.
    /// </summary>
    protected float DefaultVolume { get; set; }
    public bool PlayEndDestroy { get; set; }

    public delegate void AudioCallback(AudioSource audioSource);

    protected virtual void Awake() {
      if (audioSource == null) {
        audioSource = gameObject.GetComponent<AudioSource>();
      }

      DefaultVolume = audioSource.volume;

      PlayEndDestroy = false;

      // get audio type.
      audioType = IWAudioManager.Instance.GetAudioType(audioSource);

      // isAudioClip is evaluated first, so every player without a clip logs an error regardless of
      // the other conditions.
      if (isAudioClip && refClipType == RefClipType.FromAudioManager && playOnAwake) {
        Play();
      }
    }

    protected virtual void OnEnable() {
      IWAudioManager.Instance.Regist(this);
    }

    protected virtual void OnDisable() {
      Stop();

      // If it is quit, there is no instance, so it is a check.
      if (!IWAudioManager.isNull) {
        IWAudioManager.Instance.Unregist(this);
      }

    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor. It picks up the
    /// sibling AudioSource and turns off its playOnAwake.
    /// </summary>
    private void Reset() {
      initSource();
    }

    private void initSource() {
      if (audioSource == null) {
        AudioSource _source = gameObject.GetComponent<AudioSource>();
        if (_source != null) {
          audioSource = _source;
          audioSource.playOnAwake = false;
        }
      }
    }

    private IEnumerator CheckPlaying(AudioCallback audioEnd = null) {
      if (audioSource == null) {
        yield break;
      }
      // Waits at least one physics step before the first check, then keeps waiting while the
      // source plays or is paused. A Pause therefore never counts as the end.
      do {
        yield return new WaitForFixedUpdate();
      } while (audioSource.isPlaying || isPaused);

      if (audioEnd != null) {
        audioEnd(audioSource);
      }
      // The end callback runs before removal, so it still sees a live AudioSource.
      if (PlayEndDestroy) {
        RemoveAudio();
      }
    }

    // AudioSource fade in.
    private IEnumerator FadeIn(float fadeTime, float fadeWaitTime = 0f, AudioCallback endFadeIn = null) {
      if (audioSource != null) {
        if (fadeWaitTime > 0f) {
          yield return new WaitForSeconds(fadeWaitTime);
        }

        fadeTimer = 0f;
        while (fadeTimer < fadeTime) {
          // The ramp is linear: DefaultVolume 0.8 with fadeTime 2 gives 0.4 after one second. A
          // fadeTime of 0 skips the loop and sets DefaultVolume at once.
          audioSource.volume = (DefaultVolume * (fadeTimer / fadeTime));
          fadeTimer += Time.deltaTime;

          // Compensation deltaTime
          if (audioSource.volume >= DefaultVolume) {
            audioSource.volume = DefaultVolume;
            break;
          }

          yield return null;
        }
        audioSource.volume = DefaultVolume;
      }

      if (endFadeIn != null) {
        endFadeIn(audioSource);
      }
    }

    // AudioSource fade out.
    private IEnumerator FadeOut(float fadeTime, float fadeWaitTime = 0f, AudioCallback endFadeOut = null) {
      if (audioSource != null) {
        if (fadeWaitTime > 0f) {
          yield return new WaitForSeconds(fadeWaitTime);
        }

        fadeTimer = 0f;
        float baseVolume = audioSource.volume;
        while (fadeTimer < fadeTime) {
          // Play sets this flag; the end callback that stops the source is then skipped.
          if(isFadeOutStopCancel) {
            break;
          }

          // Ramps down from the volume at the start of the fade: from 0.6 over 2 seconds, the
          // volume is 0.45 after 0.5 seconds.
          audioSource.volume = (baseVolume * (1f - (fadeTimer / fadeTime)));
          fadeTimer += Time.deltaTime;

          // Compensation deltaTime.
          if (audioSource.volume <= 0f) {
            audioSource.volume = 0f;
            break;
          }

          yield return null;
        }
      }

      if (endFadeOut != null && !isFadeOutStopCancel) {
        endFadeOut(audioSource);
      }
    }

    public void Play(AudioCallback audioBeforePlaying = null, AudioCallback audioPlayEnd = null) {
      // Sources set to FromAudioManager return without playing; only FromAudioSource reaches
      // audioSource.Play.
      switch (refClipType) {
        case RefClipType.FromAudioSource: {
          break;
        }
        case RefClipType.FromAudioManager: {
          return;
        }
      }

      if (audioBeforePlaying != null) {
        audioBeforePlaying(audioSource);
      }
      audioSource.Play();
      isPaused = false;
      // This cancels the stop at the end of a running fade-out. Each call also starts its own
      // CheckPlaying watcher.
      isFadeOutStopCancel = true;
      StartCoroutine(CheckPlaying(audioPlayEnd));
    }

    public void PlayWithFadeIn(float fadeTime, float fadeWaitTime = 0f, AudioCallback audioBeforePlaying = null, AudioCallback audioPlayEnd = null) {
      // Starting at zero keeps the sound from playing at full volume before the fade-in's first
      // step. Any earlier fade is stopped so only one coroutine drives the volume.
      audioSource.volume = 0f;
      if (fadeCoroutine != null) {
        StopCoroutine(fadeCoroutine);
      }
      fadeCoroutine = StartCoroutine(FadeIn(fadeTime, fadeWaitTime));
      Play(audioBeforePlaying, audioPlayEnd);
      isFadeOutStopCancel = false;
    }

    public void PlayOneShot(AudioClip clip, float volumeScale = 1f, AudioCallback audioBeforePlaying = null, AudioCallback audioPlayEnd = null) {
      switch (refClipType) {
        case RefClipType.FromAudioSource: {
          if (audioBeforePlaying != null) {
            audioBeforePlaying(audioSource);
          }
          // A null clip falls back to the source's own clip.
          audioSource.PlayOneShot((clip != null) ? clip : audioSource.clip, volumeScale);
          StartCoroutine(CheckPlaying(audioPlayEnd));
          break;
        }
        case RefClipType.FromAudioManager: {
          // nothing.
          break;
        }
      }
    }

    public void Stop() {
      isPaused = false;
      audioSource.Stop();
    }

    public void StopWithFadeOut(float fadeTime, float fadeWaitTime = 0f) {
      if (fadeCoroutine != null) {
        StopCoroutine(fadeCoroutine);
      }
      // Cleared so the fade-out's end callback runs Stop, unless Play is called before the fade
      // finishes.
      isFadeOutStopCancel = false;
      fadeCoroutine = StartCoroutine(FadeOut(fadeTime, fadeWaitTime, (AudioSource aS) => {
        Stop();
      }));
    }

    public void Pause() {
      // isPaused keeps CheckPlaying waiting instead of treating the pause as the end.
      isPaused = true;
      audioSource.Pause();
    }

    public void UnPause() {
      isPaused = false;
      audioSource.UnPause();
    }

    public bool playOnAwake {
      get {
        return audioSource.playOnAwake;
      }
      set {
        audioSource.playOnAwake = value;
      }
    }

    public bool isAudioClip {
      get {
        bool result = false;
        switch (refClipType) {
          case RefClipType.FromAudioSource: {
            result = (audioSource.clip != null);
            break;
          }
          case RefClipType.FromAudioManager: {
            result = IWAudioManager.Instance.IsClipByName(audioClipName);
            break;
          }
        }
        if (!result) {
          Debug.LogError("Not found audioClip. " + gameObject.name);
        }

        return result;
      }
    }

    private void RemoveAudio() {
      switch (audioType) {
        case AudioType.SE: {
          // SE objects go back to the pool and are destroyed if release fails. If the manager is
          // already gone, the object is left as it is.
          if (!IWAudioManager.isNull && !IWAudioManager.Instance.ReleaseAudioPool(base.gameObject)) {
            if (this.gameObject != null) {
              Destroy(base.gameObject);
            }
          }
          break;
        }
        default: {
          if (this.gameObject != null) {
            Destroy(base.gameObject);
          }
          break;
        }
      }
    }

  }
}
