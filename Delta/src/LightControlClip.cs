/*
 * Creates one LightControlBehaviour playable per clip from a clone of the template. Blending lets
 * the track's mixer weight overlapping clips.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class LightControlClip : PlayableAsset, ITimelineClipAsset {
    public LightControlBehaviour template = new LightControlBehaviour();

    public ClipCaps clipCaps {
        get { return ClipCaps.Blending; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
        var playable = ScriptPlayable<LightControlBehaviour>.Create(graph, template);
        return playable;
    }
}
