/*
 * Carries a URL string, empty by default, and a streaming monitor reference, null by default, and
 * reports SET_URL. It runs no code of its own.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets the URL the receivers' streaming monitor plays.
    /// </summary>
    public class IW_GimmickAction_SetURL : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public string sendURL_ = "";
        public IW_StreamingOBS gmkOBS_ = null;      //URLを設定する配信モニター

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_URL;
        }
    }
}
