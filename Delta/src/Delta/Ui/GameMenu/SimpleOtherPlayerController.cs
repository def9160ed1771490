using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Simple view of another player in the pile-up area: name, uuid and badges.
    /// </summary>
    public class SimpleOtherPlayerController : MonoBehaviour
    {
        [SerializeField] public UserBaseInfoDisplayController userBaseInfoDisplayController;

        /// <summary>
        /// UserBaseInfoDisplay（ユーザー情報）を更新. A null or empty uuid, or this player's
        /// uuid, redraws the badges.
        /// </summary>
        public void UpdateUserBaseInfoDisplay(string uuid = null)
        {
            if (string.IsNullOrEmpty(uuid) || uuid == userBaseInfoDisplayController.uuid)
            {
                userBaseInfoDisplayController.Update();
            }
        }
    }
}
