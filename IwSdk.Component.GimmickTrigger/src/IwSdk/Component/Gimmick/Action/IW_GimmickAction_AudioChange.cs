using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Changes what the sound gimmick plays: a clip (with loop, start and volume), or a command.
    /// </summary>
    public class IW_GimmickAction_AudioChange : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public IW_Sound _soundData = null;      //対象のサウンドギミック
        public IW_Sound.eSET_TYPE _setType = IW_Sound.eSET_TYPE.Play;
        public AudioClip _setAudioClip = null;
        public bool _setClipLoop = false;
        public bool _clipPlayStart = true;
        public float _setVolume = 1f;
        public uint SerialId = 0;               //クリップの識別番号

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_SOUND;
        }
    }
}
