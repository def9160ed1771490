/*
 * Per-clip fade colour, black by default, cloned by ScreenFaderClip.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class ScreenFaderBehaviour : PlayableBehaviour {
    public Color color = Color.black;
}
