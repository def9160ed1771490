using Delta.Ui.Common;
using VRUIParts;

namespace Delta.Device
{
    /// <summary>
    /// 手のポインタが当たった 3D の UI(UI の当たり判定か VR キーボードのキー)の判定と押したときの処理
    /// </summary>
    public static class UI3DColChecker
    {
        /// <summary>
        /// どちらかに当たっているか
        /// </summary>
        public static bool CheckHitUI(UiColliderBase ui, Key vrKey)
        {
            return ui || vrKey;
        }

        /// <summary>
        /// ポインタのボタンを離したとき。UI があれば UI を、無ければキーを押し、
        /// 押したものは当たりから外す(次にポインタが当たるまで押されない)
        /// </summary>
        public static void ActionUp(ref UiColliderBase ui, ref Key vrKey)
        {
            if (ui)
            {
                ui.ButtonAction_play(ui.transform);
                ui = null;
            }
            else if (vrKey)
            {
                vrKey.HandleTriggerEnter();
                vrKey = null;
            }
        }
    }
}
