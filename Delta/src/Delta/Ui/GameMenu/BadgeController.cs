/*
 * Plain data for one badge: what is given at construction stays fixed, and child badges go in a
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// バッジ(未読の印)ひとつ。子のバッジ(ユーザーごとなど)を持てる
    /// </summary>
    public class BadgeController
    {
        /// <summary>
        /// 表示の種類
        /// </summary>
        public enum DisplyType
        {
            Mark,
            Number,
        }

        public DisplyType displyType { get; private set; }
        public string key { get; private set; }
        /// <summary>バッジを表示するオブジェクト(無いときは null)</summary>
        public GameObject badgeObject { get; private set; }
        /// <summary>
        /// The list reference is fixed and starts empty; holders change its contents.
        /// </summary>
        public List<BadgeController> childBadgeControllers { get; } = new List<BadgeController>();

        public BadgeController(DisplyType displyType, string key, GameObject badgeObject)
        {
            this.displyType = displyType;
            this.key = key;
            this.badgeObject = badgeObject;
        }
    }
}
