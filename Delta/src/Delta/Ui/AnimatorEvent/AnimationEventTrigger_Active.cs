/*
 * When AnimationEvent is called, sets every non-null entry of objs active or inactive according to
 * the single setActive flag; empty slots are skipped.
 */
using UnityEngine;

namespace Delta.Ui.AnimatorEvent
{
    public class AnimationEventTrigger_Active : AnimationEventTrigger
    {
        [SerializeField]
        private bool setActive;
        [SerializeField]
        private GameObject[] objs;

        public override void AnimationEvent()
        {
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i])
                {
                    objs[i].SetActive(setActive);
                }
            }
        }
    }
}
