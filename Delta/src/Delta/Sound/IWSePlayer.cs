/*
 * Player that always counts as SE and is removed once playback ends.
 */
using UnityEngine;

namespace Delta.Sound {
  public class IWSePlayer : IWAudioPlayer {
    protected override void Awake() {
      base.Awake();
      audioType = AudioType.SE;
      PlayEndDestroy = true;
    }
  }
}
