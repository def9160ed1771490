using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;


public class ScreenFaderMixerBehaviour : PlayableBehaviour {
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // Without a bound Image the frame does nothing.
        Image trackBinding = playerData as Image;

        if (!trackBinding)
            return;

        // Each clip's fade color counts by its weight, so with no clip playing the Image is
        // fully transparent and the screen shows through.
        Color blendedColor = Color.clear;

        int inputCount = playable.GetInputCount ();

        for (int i = 0; i < inputCount; i++)
        {
            float inputWeight = playable.GetInputWeight(i);
            ScriptPlayable<ScreenFaderBehaviour> inputPlayable = (ScriptPlayable<ScreenFaderBehaviour>)playable.GetInput(i);
            ScreenFaderBehaviour input = inputPlayable.GetBehaviour ();

            blendedColor += input.color * inputWeight;
        }

        trackBinding.color = blendedColor;
    }
}
