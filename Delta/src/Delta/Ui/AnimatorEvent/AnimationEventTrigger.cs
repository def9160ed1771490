/*
 * Base component with an empty, overridable AnimationEvent method for derived triggers.
 */
using UnityEngine;

namespace Delta.Ui.AnimatorEvent
{
    public class AnimationEventTrigger : MonoBehaviour
    {
        public virtual void AnimationEvent(){}
    }
}
