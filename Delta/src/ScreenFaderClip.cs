/*
 * Creates one ScreenFaderBehaviour playable per clip from a clone of the template. Blending lets
 * the track's mixer weight overlapping clips.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class ScreenFaderClip : PlayableAsset, ITimelineClipAsset {
    public ScreenFaderBehaviour template = new ScreenFaderBehaviour();

    public ClipCaps clipCaps {
        get { return ClipCaps.Blending; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
        var playable = ScriptPlayable<ScreenFaderBehaviour>.Create(graph, template);
        return playable;
    }
}
