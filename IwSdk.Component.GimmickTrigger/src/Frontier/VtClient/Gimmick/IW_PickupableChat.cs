using IwSdk.Component.Gimmick.Action;
using UnityEngine;

namespace Frontier.VtClient.Gimmick
{
    /// <summary>
    /// A chat board that can be picked up (with IW_Pickup on the same object): the client opens
    /// its log menu (Menu) while it is held, and says which hand holds it.
    /// </summary>
    public class IW_PickupableChat : MonoBehaviour
    {
        //--------------------------------------------------------------
        float timer_ = 0f;      //最後に書き込んでからの時間
        bool isRightHand_ = false;  //右手で持っている

        //--------------------------------------------------------------
        public GameObject Menu { get; set; } = null;    //開いているログメニュー

        //--------------------------------------------------------------
        public void ResetTimer(float time)
        {
            timer_ = time;
        }

        // 表示設定のアクション（番号と大きさを入れて返す）。無ければnull
        public IW_GimmickAction_ChatPickupInfo GetChatPickInfoAction(int chatAssign, float scaleRate)
        {
            var action = GetComponentInChildren<IW_GimmickAction_ChatPickupInfo>(true);
            if (action != null)
            {
                action.chatAssign_ = chatAssign;
                action.scaleRate_ = scaleRate;
            }
            return action;
        }

        // 文字を書くアクション（文字を入れて返す）。無ければnull
        public IW_GimmickAction_SetText GetTextAction(string text)
        {
            var action = GetComponentInChildren<IW_GimmickAction_SetText>(true);
            if (action != null)
            {
                action.text_ = text;
            }
            return action;
        }

        // 持っている手
        public void SetHand(bool isR)
        {
            isRightHand_ = isR;
        }

        //--------------------------------------------------------------
        void Update()
        {
            timer_ += Time.deltaTime;
        }
    }
}
