/*
 * Central audio hub. Awake loads clip assets, source prefabs and the first audio mixer from
 * Resources, maps each AudioType name to a mixer group and creates a child object pool. PlaySound
 * looks up a prefab by name and routes it by the mixer group it outputs to. APP prefabs are
 * instantiated and become CurrentBGM, while SE prefabs come from the pool and are throttled per
 * name. IWAudioPlayer instances register here while enabled, and volume and pitch are written to
 * mixer parameters named after the AudioType.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Delta.Core.Utility;
using UnityEngine.Audio;

namespace Delta.Sound {
  public class IWAudioManager : MonoBehaviour {
    // mixer setting
    private AudioMixer defaultAudioMixer;
    /// <summary>
    /// Awake fills this with one group per AudioType whose name matches a group in the loaded
    /// mixer. Types with no matching group are absent, so mixer calls for them do nothing.
    /// </summary>
    private Dictionary<AudioType, AudioMixerGroup> mixers = new Dictionary<AudioType, AudioMixerGroup>();

    // AudioClips list
    private Dictionary<string, AudioClip> audioClips = new Dictionary<string, AudioClip>();

    // AudioSources list
    private Dictionary<string, AudioSource> audioSources = new Dictionary<string, AudioSource>();
    private List<AudioSource> voiceChatSources = new List<AudioSource>();
    /// <summary>
    /// Players add themselves in OnEnable and remove themselves in OnDisable. The app and SE player
    /// lists are filtered from this list.
    /// </summary>
    private List<IWAudioPlayer> runPlayer = new List<IWAudioPlayer>();

    // AudioPool
    private ObjectPool audioPool = null;

    //Duplicate SE
    private List<string> duplicateSEList = new List<string>();
    /// <summary>
    /// Length, in Update calls, of the window in which a repeated SE name is ignored.
    /// </summary>
    private int poolframe = 2;
    /// <summary>
    /// Starts at 0, so the first Update clears the list and sets this counter to poolframe.
    /// </summary>
    private int framecnt = 0;

    // current BGM
    public IWAudioPlayer CurrentBGM { get; private set; }
    /// <summary>
    /// Held in decibels after ToDecibel, not as the linear value passed to SetMixerVolume.
    /// </summary>
    public float MasterVolume { get; private set; }

    /// <summary>
    /// LoadAudioMixer has to run before the group lookup below. When no mixer is found, the lookup
    /// is skipped, mixers stays empty and every source is reported as Unknown.
    /// </summary>
    private void Awake() {
      LoadAudioClips();
      LoadAudioSources();
      LoadAudioMixer();

      DontDestroyOnLoad(this);

      CurrentBGM = null;

      // create default AudioMixerGroup.
      if (defaultAudioMixer) {
        mixers.Clear();
        foreach (AudioType t in System.Enum.GetValues(typeof(AudioType))) {
          // get AudioMixerGroup.
          AudioMixerGroup[] amg = defaultAudioMixer.FindMatchingGroups(t.ToString());
          if (amg.Length > 0) {
            mixers.Add(t, amg[0]);
          }
        }
      }

      // The pool object is a child with no target and a limit of 10. PlaySound draws SE instances
      // from it by name.
      if (audioPool == null) {
        GameObject obj = new GameObject("AudioPool");
        if (obj) {
          obj.transform.SetParent(this.transform, false);
          audioPool = obj.AddComponent<ObjectPool>();
          audioPool.targetObject = null;
          audioPool.poolObjectNumLimit = 10;
          audioPool.AdjustPool();
        }
      }
    }

    /// <summary>
    /// With poolframe 2 the counter runs 2, 1, 0, so the list is cleared every second frame. An SE
    /// name requested twice within that window plays only once.
    /// </summary>
    private void Update()
    {
      if (duplicateSEList != null)
      {
        framecnt--;
        if(framecnt <= 0)
        {
          duplicateSEList.Clear();
          framecnt = poolframe;
        }
      }
    }

    public void Regist(IWAudioPlayer aS) {
      runPlayer.Add(aS);
    }

    public void Unregist(IWAudioPlayer aS) {
      runPlayer.Remove(aS);
    }

    // Play audio clip by name.
    public void PlaySound(string filename, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null, bool audioTypeIsSE = false) {
      // Forwards with zero fade time and wait, so APP prefabs use Play and SE prefabs use
      // PlayOneShot.
      PlaySound(filename, 0f, 0f, audioBeforePlaying, audioPlayEnd, audioTypeIsSE);
    }

    // Play audio clip by name. (fadeIn)
    public void PlaySound(string filename, float fadeTime, float fadeWaitTime = 0f, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null, bool audioTypeIsSE = false) {
      AudioSource audioSource = FindSourceByName(filename);
      if (audioSource == null) {
        Debug.LogWarning("Not found AudioSource. ");
        return;
      }

      // The type comes from the prefab's output mixer group, and audioTypeIsSE forces the pooled
      // SE path. Any other type, including Unknown, matches no case and nothing plays.
      AudioType type = GetAudioType(audioSource);
      if(audioTypeIsSE) {
        type = AudioType.SE;
      }
      switch (type) {
        case AudioType.APP: {
          // Each call makes a fresh copy under the manager and sets it as CurrentBGM without
          // stopping the previous one. IWSound.PlayBgm stops the old BGM before calling this.
          AudioSource source = Instantiate(audioSource, transform);
          if (source) {
            IWAudioPlayer player = source.GetComponent<IWAudioPlayer>();
            if (player) {
              if (fadeTime > 0f) {
                player.PlayWithFadeIn(fadeTime, fadeWaitTime, audioBeforePlaying, audioPlayEnd);
              } else {
                player.Play(audioBeforePlaying, audioPlayEnd);
              }
              CurrentBGM = player;
            } else {
              Destroy(source.gameObject);
              Debug.LogWarning("Not found AudioPlayer. ");
            }
          }
          break;
        }

        case AudioType.SE: {
            // For each of the three project ids checked, the shared ok, cancel and focus sounds
            // are skipped, and one id also skips an emote sound. The break leaves the switch
            // before the duplicate list is touched.
            if (AppConfig.projectId == AppConfig.ProjectId.Delta)
            {
                // Deltaの時は再生しない
                if (filename == "se_common_ok")
                {
                    break;
                }
                else if (filename == "se_common_cancel")
                {
                    break;
                }
                else if (filename == "se_common_focus")
                {
                    break;
                }
            }
            else if (AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                if(filename == "se_common_ok")
                {
                    break;
                }
                else if(filename == "se_common_cancel")
                {
                    break;
                }
                else if(filename == "se_common_focus")
                {
                    break;
                }
            }
            else if(AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                // Lifeの時は再生しない
                if (filename == "se_common_ok")
                {
                    break;
                }
                else if (filename == "se_common_cancel")
                {
                    break;
                }
                else if (filename == "se_common_focus")
                {
                    break;
                }
                else if(filename == "se_emote_001")
                {
                    break;
                }
            }

            // A name already recorded since the last clear returns without playing. Otherwise the
            // name is recorded, so the next request in the same window is dropped.
            if (duplicateSEList != null)
            {
                for (int i = 0; i < duplicateSEList.Count; ++i)
                {
                    if (duplicateSEList[i] != null && filename != null && filename == duplicateSEList[i])
                    {
                        // 何もせず抜ける
                        return;
                    }
                }
                duplicateSEList.Add(filename);
            }

            // The pool gets the name, the manager as parent and the prefab's GameObject. If the
            // pool was never created, obj is null and nothing plays.
            GameObject obj = audioPool?.GetObjectByName(filename, true, this.gameObject.transform, audioSource?.gameObject);

          if (obj) {
            IWAudioPlayer player = obj.GetComponent<IWAudioPlayer>();
            if (player && fadeTime > 0f) {
              player.PlayWithFadeIn(fadeTime, fadeWaitTime, audioBeforePlaying, audioPlayEnd);
            } else if (player) {
              player.PlayOneShot(null, 1f, audioBeforePlaying, audioPlayEnd);
            } else {
              Destroy(obj);
              Debug.LogWarning("Not found AudioPlayer. ");
            }
          }
          break;
        }
      }
    }

    // Replace BGM playing
    public void ChangePlayingBGM(string filename, float fadeTime, float fadeWaitTime = 0f, IWAudioPlayer.AudioCallback audioBeforePlaying = null, IWAudioPlayer.AudioCallback audioPlayEnd = null) {
      AudioSource audioSource = FindSourceByName(filename);
      if (audioSource == null) {
        Debug.LogWarning("Not found AudioSource. ");
        return;
      }

      AudioType type = GetAudioType(audioSource);
      switch (type) {
        case AudioType.APP: {
          AudioSource source = Instantiate(audioSource, transform);
          if (source) {
            IWAudioPlayer player = source.GetComponent<IWAudioPlayer>();
            if (player) {
              if (fadeTime > 0f) {
                player.PlayWithFadeIn(fadeTime, fadeWaitTime, audioBeforePlaying, audioPlayEnd);
                // The old BGM is still CurrentBGM at this point, so it must be stopped before the
                // assignment below. With fadeTime 2, the new copy fades in while the old one fades
                // out over the same 2 seconds and is removed once it stops.
                StopPlayingBgmWithFadeOut(fadeTime);
              } else {
                player.Play(audioBeforePlaying, audioPlayEnd);
                StopPlayingBgm();
              }
              CurrentBGM = player;
            } else {
              Destroy(source.gameObject);
              Debug.LogWarning("Not found AudioPlayer. ");
            }
          }
          break;
        }
        case AudioType.SE: {
          Debug.LogWarning("[IWAudioManager.ChangePlayingBGM] Cannot be used for Sound Effect. ");
          break;
        }
      }
    }

    // Get AudioMixerGroup type.
    public AudioType GetAudioType(AudioSource source) {
      // Returns the key whose group equals the source's output group. With no match,
      // FirstOrDefault yields a pair with a null Value, so the result is Unknown; the same happens
      // for a source with no output group.
      KeyValuePair<AudioType, AudioMixerGroup> result = mixers.FirstOrDefault(m => m.Value == source.outputAudioMixerGroup);
      if (result.Value != null) {
        return result.Key;
      }
      return AudioType.Unknown;
    }

    // Stopping on playing BGM with fade out.
    public void StopPlayingBgmWithFadeOut(float fadeTime) {
      if(CurrentBGM != null) {
        CurrentBGM.StopWithFadeOut(fadeTime);
        // PlayEndDestroy lets the player's CheckPlaying coroutine remove it once the fade has
        // ended playback. Clearing CurrentBGM right away lets a new BGM start during the fade.
        CurrentBGM.PlayEndDestroy = true;
        CurrentBGM = null;
      }
    }

    // Stopping on playing BGM.
    public void StopPlayingBgm() {
      if (CurrentBGM != null) {
        CurrentBGM.Stop();
        CurrentBGM.PlayEndDestroy = true;
        CurrentBGM = null;
      }
    }

    // Find audio clip by name.
    public AudioClip FindClipByName(string clipName) {
      if (string.IsNullOrEmpty(clipName)) {
        return null;
      }

      AudioClip audioClip = null;
      if (audioClips.ContainsKey(clipName)) {
        audioClip = audioClips[clipName];
      }

      return audioClip;
    }

    // Find audio clip exists by name.
    public bool IsClipByName(string clipName) {
      return (FindClipByName(clipName) != null);
    }

    // Find audio playing object by name.
    public AudioSource FindSourceByName(string sourceName) {
      if (string.IsNullOrEmpty(sourceName)) {
        return null;
      }

      AudioSource audioSource = null;
      if (audioSources.ContainsKey(sourceName)) {
        audioSource = audioSources[sourceName];
      }

      return audioSource;
    }

    // Get app audio list.
    public List<IWAudioPlayer> appIWAudioPlayer {
      get {
        // check exist already.
        if (!mixers.ContainsKey(AudioType.APP)) {
          return new List<IWAudioPlayer>();
        }
        // A player counts as app audio only while its source routes to the APP group. Without an
        // APP group the list is empty.
        return runPlayer.FindAll(ap => ap.audioSource.outputAudioMixerGroup == mixers[AudioType.APP]);
      }
    }

    // Get se list.
    public List<IWAudioPlayer> seIWAudioPlayer {
      get {
        // check exist already.
        if (!mixers.ContainsKey(AudioType.SE)) {
          return new List<IWAudioPlayer>();
        }
        return runPlayer.FindAll(ap => ap.audioSource.outputAudioMixerGroup == mixers[AudioType.SE]);
      }
    }

    public void SetMixerPitch(AudioType type, float fv) {
      if (mixers.ContainsKey(type)) {
        // Writes the exposed parameter named after the type plus Pitch, such as SEPitch, clamped
        // to 0.01–10. A value of 20 is stored as 10.
        mixers[type].audioMixer.SetFloat(type.ToString() + "Pitch", Mathf.Clamp(fv, .01f, 10.0f));
      }
    }

    public void SetMixerVolume(AudioType type, float fv) {
      // Input is linear: 0.5 becomes about −6 dB, 0 becomes −80 dB, and anything above 1 is
      // clamped to 0 dB.
      fv = ToDecibel(fv);

      if (type == AudioType.MASTER) {
        MasterVolume = fv;
      }

      if (mixers.ContainsKey(type)) {
        bool result = mixers[type].audioMixer.SetFloat(type.ToString() + "Volume", fv);
        Debug.Log("SetFlat(" + type.ToString() + ") result=" + result.ToString());
      }
    }

    public float GetMixerPitch(AudioType type) {
      float fv = 0.0f;
      if (mixers.ContainsKey(type)) {
        mixers[type].audioMixer.GetFloat(type.ToString() + "Pitch", out fv);
      }
      return fv;
    }

    public float GetMixerVolume(AudioType type) {
      float fv = 0.0f;
      if (mixers.ContainsKey(type)) {
        bool result = mixers[type].audioMixer.GetFloat(type.ToString() + "Volume", out fv);
        Debug.Log("GetFlat(" + type.ToString() + ") result=" + result.ToString());
      }
      // If the type has no group, fv stays at 0 dB and the result is 1, while GetMixerPitch
      // returns 0 in the same case.
      return FromDecibel(fv);
    }

    public float ToDecibel(float _volume) {
      if (_volume <= 0f) {
        return -80f;
      } else {
        return Mathf.Clamp(20f * Mathf.Log10(_volume), -80f, 0f);
      }
    }

    public float FromDecibel(float _decibel) {
      if (_decibel <= -80f) {
        return 0f;
      } else {
        // Inverse of ToDecibel: −6.02 dB gives 10^(−0.301) ≈ 0.5, and values at or below −80 dB
        // read as 0.
        return Mathf.Clamp01(Mathf.Pow(10f, _decibel / 20f));
      }
    }

    // load AudioClips.
    private void LoadAudioClips() {
      Object[] clips = Resources.LoadAll("Sound/Clips", typeof(AudioClip));
      foreach (Object clip in clips) {
        // When two clips share a name, the first one returned keeps the key and later ones are
        // ignored.
        if (!audioClips.ContainsKey(clip.name)) {
          audioClips.Add(clip.name, clip as AudioClip);
        }
      }
    }

    // load AudioSources.
    private void LoadAudioSources() {
      Object[] sources = Resources.LoadAll("Sound/Prefab", typeof(AudioSource));
      foreach (Object source in sources) {
        if (!audioSources.ContainsKey(source.name)) {
          audioSources.Add(source.name, source as AudioSource);
        }
      }
    }

    // load AudioMixer.
    private void LoadAudioMixer() {
      // This local array hides the mixers field. Only the first mixer found under Sound/ becomes
      // the default.
      Object[] mixers = Resources.LoadAll("Sound/", typeof(AudioMixer));
      if (mixers.Length > 0) {
        defaultAudioMixer = mixers[0] as AudioMixer;
      }
    }

    // load AudioSource from instance scene in hierarchy.
    public void LoadAudioSourcesInHierarchy(GameObject sceneRoot) {
      if (sceneRoot != null) {
        AudioSource[] audios = sceneRoot.GetComponentsInChildren<AudioSource>();
        KeyValuePair<AudioType, AudioMixerGroup> worldMixerGroup = mixers.FirstOrDefault(m => m.Key == AudioType.WORLD);
        foreach (AudioSource s in audios) {
          // Only active, enabled sources with no output group are routed to WORLD. If WORLD has no
          // group, the pair's Value is null and these sources stay unrouted.
          if (s && s.isActiveAndEnabled && s.outputAudioMixerGroup == null) {
            s.outputAudioMixerGroup = worldMixerGroup.Value;
            Debug.Log("Set AudioSource to AudioMixerGroup in the hierarchy. " + s.name);
          }
        }
      }
    }

    public void AddVoiceChatAudioSource(AudioSource audioSource) {
      if (!voiceChatSources.Contains(audioSource)) {
        voiceChatSources.Add(audioSource);
      }
    }

    public void RemoveVoiceChatAudioSource(AudioSource audioSource) {
      if (voiceChatSources.Contains(audioSource)) {
        voiceChatSources.Remove(audioSource);
      }
    }

    public bool ReleaseAudioPool(GameObject audioObject) {
      if ((audioPool == null) || (audioObject == null)) {
        return false;
      }
      // IWAudioPlayer.RemoveAudio destroys the object when this returns false.
      return audioPool.ReleasePool(audioObject);
    }

    public void DestroyAudioPoolObjects() {
      if (audioPool != null) {
        audioPool.DestroyPoolObjects();
      }
    }

    private static IWAudioManager _instance;

    public static IWAudioManager Instance {
      get {
        if (_instance == null) {
          // Reuses a manager already in the scene, or creates one on a new GameObject. Its Awake
          // runs inside AddComponent, so the first access loads all audio resources.
          _instance = (IWAudioManager)FindObjectOfType(typeof(IWAudioManager));
          if (_instance == null) {
            GameObject obj = new GameObject("__IWAudioManager");
            _instance = obj.AddComponent<IWAudioManager>();
          }
        }
        return _instance;
      }
    }

    public static bool isNull {
      get {
        // Reads the cached field without creating a manager, so players can check for one during
        // shutdown. A destroyed manager also compares equal to null.
        return (_instance == null);
      }
    }
  }
}
