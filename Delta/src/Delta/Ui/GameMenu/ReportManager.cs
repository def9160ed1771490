/*
 * Holds the uuids of users this player has reported, in a set that Initialize empties. Adding
 * ignores null, empty and duplicate uuids, and the lookup answers false for null.
 */
using System.Collections.Generic;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 通報(キック)したユーザーの一覧。ワールドに入るたびに空にする
    /// </summary>
    public class ReportManager : SingletonMonoBehaviour<ReportManager>
    {
        private readonly HashSet<string> blockList = new HashSet<string>();

        public void Initialize()
        {
            blockList.Clear();
        }

        /// <summary>
        /// 通報したユーザーを一覧に加える
        /// </summary>
        public void AddBlockUser(string characterUuid)
        {
            if (string.IsNullOrEmpty(characterUuid))
            {
                return;
            }
            blockList.Add(characterUuid);
        }

        public bool IsExistBlockList(string characterUuid)
        {
            // Empty strings are never added, so they also give false.
            return characterUuid != null && blockList.Contains(characterUuid);
        }
    }
}
