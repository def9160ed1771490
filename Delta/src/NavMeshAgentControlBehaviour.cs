/*
 * Per-clip data: the target transform, plus a flag showing whether that target was already sent to
 * the agent.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.AI;

[Serializable]
public class NavMeshAgentControlBehaviour : PlayableBehaviour {
    public Transform destination;

    public bool destinationSet;
    
    public override void OnPlayableCreate(Playable playable)
    {
        destinationSet = false;
    }
}
