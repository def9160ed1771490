/*
 * Keeps a list of the world's chairs, with no nulls and no repeats, and answers who sits on them
 * by reading each chair's SitAvatarObject. GetSitPlayerList drops destroyed chairs and pairs each
 * occupied chair with the MunObjSync found on its sitter or a parent of it.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using IwSdk.Component.Gimmick.Gadget;

namespace Delta.VtClient.Gimmick.Chair
{
    /// <summary>
    /// ワールド内の椅子の一覧と、誰がどの椅子に座っているかを持つ
    /// </summary>
    public class LocalChairManager : SingletonMonoBehaviour<LocalChairManager>
    {
        /// <summary>
        /// 椅子に座っているプレイヤー
        /// </summary>
        public class SitPlayer
        {
            public MunObjSync player;
            public IW_Chair chair;
        }

        private readonly List<IW_Chair> chairList = new List<IW_Chair>();

        public void AddChairList(IW_Chair chair)
        {
            // A chair registered twice still has one entry.
            if (chair == null || chairList.Contains(chair))
            {
                return;
            }
            chairList.Add(chair);
        }

        /// <summary>
        /// 自分以外のアバターがその椅子に座っているか
        /// </summary>
        public bool GetOtherPlayerSitCheck(IW_Chair chair)
        {
            if (chair == null || chair.SitAvatarObject == null)
            {
                return false;
            }
            // Compares the sitter with MoveManager's avatar, so any sitter other than the local
            // avatar returns true.
            return chair.SitAvatarObject != MoveManager.Instance.Avatar;
        }

        /// <summary>
        /// 座っている他人のアバターと椅子の組の一覧。破棄された椅子は一覧から外す
        /// </summary>
        public List<SitPlayer> GetSitPlayerList()
        {
            // Unity's == null is true for destroyed objects, so this drops chairs destroyed since
            // they were added, before their SitAvatarObject is read.
            chairList.RemoveAll(c => c == null);
            var list = new List<SitPlayer>();
            foreach (var chair in chairList)
            {
                if (chair.SitAvatarObject == null)
                {
                    continue;
                }
                // A sitter with no MunObjSync on itself or a parent is left out of the list.
                var player = chair.SitAvatarObject.GetComponentInParent<MunObjSync>();
                if (player != null)
                {
                    list.Add(new SitPlayer { player = player, chair = chair });
                }
            }
            return list;
        }
    }
}
