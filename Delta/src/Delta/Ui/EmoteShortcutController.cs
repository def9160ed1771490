/*
 * Keeps the shortcut slots assigned in the inspector in line with the user's three saved shortcut
 * emote IDs. Initialize looks those IDs up in the emote table for the current project and fills
 * each slot, giving it DoEmote as its action. Set and SetAll change slots only locally.
 * DoUpdateAPI compares the slot IDs with the saved ones, sends them to the server only when one
 * differs, and copies them into the saved info once the request completes.
 */
using Delta.Avatar;
using Delta.Avatar.Emote;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using System;
using UnityEngine;

namespace Delta.Ui
{
    public class EmoteShortcutController : MonoBehaviour
    {
        [SerializeField]
        private GameMenu.EmoteShortcut[] mShortcuts;

        /// <summary>
        /// ショートカット数
        /// </summary>
        public int ShortcutNum { get { return mShortcuts == null ? 0 : mShortcuts.Length; } }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            var shortcut = UserInfoManager.getInstance.myEmoteInfo;

            // Slot i takes the saved ID at position i of this array.
            var shortcuts = new int[] { shortcut.shortcut1Id, shortcut.shortcut2Id, shortcut.shortcut3Id };

            EmoteData[] table = null;
            // Only the four listed projects pick a table; for any other project the table stays
            // null.
            switch (AppConfig.projectId)
            {
                case AppConfig.ProjectId.Delta:
                case AppConfig.ProjectId.Life:
                case AppConfig.ProjectId.Chemistry:
                    table = EmoteMasterData.Load(EmoteMasterData.DataType.Emote);
                    break;
                case AppConfig.ProjectId.Pike:
                    table = EmoteMasterData.Load(EmoteMasterData.DataType.PikeEmote);
                    break;
            }

            for (int i = 0; i < mShortcuts.Length; i++)
            {
                // An ID with no match in the table yields null, and that null is passed on to the
                // slot.
                EmoteData shortcutEmote = Array.Find(table, emote => emote.ID == shortcuts[i]);
                mShortcuts[i].Initialize(shortcutEmote, this.DoEmote);
            }
        }

        /// <summary>
        /// セットする
        /// </summary>
        /// <param name="index"></param>
        /// <param name="emote"></param>
        public void Set(int index, EmoteData emote)
        {
            // Indexes that are negative or past the last slot are ignored.
            if (mShortcuts.Length > index && 0 <= index)
            {
                mShortcuts[index].Set(emote);
            }
        }

        /// <summary>
        /// 全て設定
        /// </summary>
        /// <param name="emotes"></param>
        public void SetAll(EmoteData[] emotes)
        {
            for (var i = 0; i < mShortcuts.Length; ++i)
            {
                // Slots past the end of the array are cleared with null, and extra array entries
                // are ignored: two emotes with three slots leave the third slot empty.
                var data = emotes.Length > i ? emotes[i] : null;
                mShortcuts[i].Set(data);
            }
        }

        public void DoEmote(EmoteData data)
        {
            // Passes the emote's ID and a fixed 2f to the local avatar's emote manager.
            UserInfoManager.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(data.ID, 2f);
        }

        public void DoUpdateAPI()
        {
            // Sized to match the three saved IDs; an empty slot is sent as 0.
            var tables = new int[3];
            for (var i = 0; i < this.mShortcuts.Length; ++i) tables[i] = mShortcuts[i].Data != null ?  mShortcuts[i].Data.ID : 0;

            var shortcut = UserInfoManager.getInstance.myEmoteInfo;
            int[] shortcuts = new int[] { shortcut.shortcut1Id, shortcut.shortcut2Id, shortcut.shortcut3Id };

            var isUpdate = false;
            // ちゃんと変化があるか
            for (var i = 0; i < shortcuts.Length; ++i) { isUpdate = isUpdate || tables[i] != shortcuts[i]; }

            if (isUpdate)
            {
                var requestData = EmoteShortcutUpdateContainer.GetRequestData(tables[0], tables[1], tables[2]);
                // サーバーへエモートデータを送る
                WebRequestManager.Instance.StartRequest("/emote/shortcut/update", WebRequestManager.ReceiveType.Json, requestData, () =>
                {
                    // エモートの表情更新
                    shortcut.shortcut1Id = tables[0];
                    shortcut.shortcut2Id = tables[1];
                    shortcut.shortcut3Id = tables[2];
                });
            }
        }


    }
}
