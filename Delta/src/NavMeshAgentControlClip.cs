/*
 * Clones the template into a new playable, then resolves the exposed destination through the
 * graph's resolver and stores it on that clone. Scene objects can only be referenced from an asset
 * this way. Blending is off.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class NavMeshAgentControlClip : PlayableAsset, ITimelineClipAsset {
    [HideInInspector]
    public NavMeshAgentControlBehaviour template = new NavMeshAgentControlBehaviour();
    public ExposedReference<Transform> destination;

    public ClipCaps clipCaps { get { return ClipCaps.None; } }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
        var playable = ScriptPlayable<NavMeshAgentControlBehaviour>.Create(graph, template);
        NavMeshAgentControlBehaviour clone = playable.GetBehaviour();
        clone.destination = destination.Resolve(graph.GetResolver());
        return playable;
    }
}
