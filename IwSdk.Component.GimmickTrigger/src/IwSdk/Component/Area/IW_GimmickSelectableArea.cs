/*
 * Holds the gimmicks this area makes selectable, filled in the inspector or at run time through
 * SetTargetGimmick.
 */
using System.Collections.Generic;
using IwSdk.Component.Gimmick;
using UnityEngine;

namespace IwSdk.Component.Area
{
    /// <summary>
    /// An area in which the gimmicks TargetGimmicks can be selected (operated).
    /// </summary>
    public class IW_GimmickSelectableArea : IW_AreaBase
    {
        //--------------------------------------------------------------
        [SerializeField] List<IW_GimmickBase> targetGimmicks_ = new List<IW_GimmickBase>();

        //--------------------------------------------------------------
        public List<IW_GimmickBase> TargetGimmicks => targetGimmicks_;

        //--------------------------------------------------------------
        // このエリアで選択できるギミックに加える
        public void SetTargetGimmick(IW_GimmickBase gimmick)
        {
            // Skips a gimmick already listed, so calling this again for the same gimmick still
            // leaves one entry.
            if (!targetGimmicks_.Contains(gimmick))
            {
                targetGimmicks_.Add(gimmick);
            }
        }
    }
}
