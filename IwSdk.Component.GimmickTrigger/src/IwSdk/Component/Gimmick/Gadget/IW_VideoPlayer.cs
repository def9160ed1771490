using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A video player gimmick with a list of clips; the client's controller plays them and keeps
    /// CurrentPlayIndex and IsSetupPlayer up to date. Its triggers carry the control actions.
    /// </summary>
    public class IW_VideoPlayer : IW_GimmickBase
    {
        //--------------------------------------------------------------
        // 操作の種類（同期で送る）
        public enum ControlType
        {
            None,
            Play,
            Pause,
            Stop,
            Next,
            Prev,
        }

        //--------------------------------------------------------------
        public bool isPlaySame = false;     //同じ番号でも再生し直す

        //--------------------------------------------------------------
        public int CurrentPlayIndex { get; set; } = -1;     //再生中の番号（-1で無し）
        public bool IsSetupPlayer { get; set; } = false;    //プレイヤーの準備ができた
        public bool IsOperated { get; set; } = false;       //一度でも操作された

        //--------------------------------------------------------------
        // index番目のトリガー。無ければnull
        public IW_GimmickTriggerCluster GetGimmickTrigger(int index)
        {
            var list = GetTriggerList();
            return (0 <= index && index < list.Count) ? list[index].GetComponent<IW_GimmickTriggerCluster>() : null;
        }
    }
}
