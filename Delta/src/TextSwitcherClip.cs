/*
 * Creates one TextSwitcherBehaviour playable per clip from a clone of the template. Blending lets
 * overlapping clips carry weights for a mixer.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class TextSwitcherClip : PlayableAsset, ITimelineClipAsset {
    public TextSwitcherBehaviour template = new TextSwitcherBehaviour();

    public ClipCaps clipCaps {
        get { return ClipCaps.Blending; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
        var playable = ScriptPlayable<TextSwitcherBehaviour>.Create(graph, template);
        return playable;
    }
}
