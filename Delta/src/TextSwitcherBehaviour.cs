/*
 * Per-clip text, colour and font size for the text switcher.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class TextSwitcherBehaviour : PlayableBehaviour {
    public string text;
    public Color color = Color.white;
    public int fontSize = 14;
}
