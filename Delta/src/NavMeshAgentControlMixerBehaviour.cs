/*
 * Mixer for a NavMeshAgent track that sends each clip's destination to the agent once. An input
 * qualifies when its weight exceeds 0.5, its destination exists, it has not been applied yet and
 * the agent is on the NavMesh. With clips at weights 0.7 and 0.3, only the first qualifies.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.AI;


public class NavMeshAgentControlMixerBehaviour : PlayableBehaviour {
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        NavMeshAgent trackBinding = playerData as NavMeshAgent;

        // Unity's object test: returns when the binding is missing or destroyed.
        if (!trackBinding)
            return;

        int inputCount = playable.GetInputCount ();
   
        for (int i = 0; i < inputCount; i++)
        {
            float inputWeight = playable.GetInputWeight(i);
            ScriptPlayable<NavMeshAgentControlBehaviour> inputPlayable = (ScriptPlayable<NavMeshAgentControlBehaviour>)playable.GetInput(i);
            NavMeshAgentControlBehaviour input = inputPlayable.GetBehaviour ();
            
            // Use the first input with weight > 0.5f (to avoid using clips currently overlapped)
            if (inputWeight > 0.5f && !input.destinationSet && input.destination && trackBinding.isOnNavMesh) {
                trackBinding.SetDestination(input.destination.position);
                input.destinationSet = true; // will be reset by template's OnPlayableCreate
            }
        }
    }
}
