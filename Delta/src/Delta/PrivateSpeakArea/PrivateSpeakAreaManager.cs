/*
 * Tracks which private speak areas the local player is inside, so chat can be limited to an area
 * while at least one is entered. Enter and exit calls add and remove areas, and GetNowAreaChat
 * answers whether any live area remains.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.PrivateSpeakArea
{
    /// <summary>
    /// 自分が入っているプライベートスピーカーエリアを持つ。
    /// エリアに入っている間はエリア内だけの会話になる
    /// </summary>
    public class PrivateSpeakAreaManager : SingletonMonoBehaviour<PrivateSpeakAreaManager>
    {
        /// <summary>
        /// 入っているエリア(入った順)
        /// </summary>
        private readonly List<GameObject> enteringAreas = new List<GameObject>();

        public void Initialize()
        {
            enteringAreas.Clear();
        }

        public void Destroy()
        {
            enteringAreas.Clear();
        }

        /// <summary>
        /// エリアに入った。滞在中は毎フレーム呼ばれるので、同じエリアは1度だけ記録する
        /// </summary>
        public void AreaEnter(GameObject area)
        {
            if (area == null || enteringAreas.Contains(area))
            {
                return;
            }
            enteringAreas.Add(area);
        }

        public void AreaExit(GameObject area)
        {
            // Leaving an area that was never recorded does nothing.
            enteringAreas.Remove(area);
        }

        /// <summary>
        /// いずれかのエリアに入っていてエリア内の会話になっているか。消えたエリアは数えない
        /// </summary>
        public bool GetNowAreaChat()
        {
            // Unity's == null is true for destroyed objects, so areas destroyed without an exit
            // call are dropped here.
            enteringAreas.RemoveAll(a => a == null);
            return enteringAreas.Count > 0;
        }
    }
}
