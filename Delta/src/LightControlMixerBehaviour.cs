using UnityEngine;
using UnityEngine.Playables;


public class LightControlMixerBehaviour : PlayableBehaviour {
    // The bound Light's own values, read on the first frame; where the clips' weights add up to
    // less than 1 the rest of the weight goes to these, and the Light gets them back when the
    // timeline stops (its graph is destroyed).
    Light boundLight;
    Color defaultColor;
    float defaultIntensity;
    float defaultBounceIntensity;
    float defaultRange;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // Without a bound Light the frame does nothing.
        Light trackBinding = playerData as Light;

        if (!trackBinding)
            return;

        if (!boundLight) {
            defaultColor = trackBinding.color;
            defaultIntensity = trackBinding.intensity;
            defaultBounceIntensity = trackBinding.bounceIntensity;
            defaultRange = trackBinding.range;
            boundLight = trackBinding;
        }

        Color blendedColor = Color.clear;
        float blendedIntensity = 0f;
        float blendedBounceIntensity = 0f;
        float blendedRange = 0f;
        float totalWeight = 0f;

        int inputCount = playable.GetInputCount ();

        for (int i = 0; i < inputCount; i++)
        {
            float inputWeight = playable.GetInputWeight(i);
            ScriptPlayable<LightControlBehaviour> inputPlayable = (ScriptPlayable<LightControlBehaviour>)playable.GetInput(i);
            LightControlBehaviour input = inputPlayable.GetBehaviour ();

            blendedColor += input.color * inputWeight;
            blendedIntensity += input.intensity * inputWeight;
            blendedBounceIntensity += input.bounceIntensity * inputWeight;
            blendedRange += input.range * inputWeight;
            totalWeight += inputWeight;
        }

        float rest = 1f - totalWeight;
        trackBinding.color = blendedColor + defaultColor * rest;
        trackBinding.intensity = blendedIntensity + defaultIntensity * rest;
        trackBinding.bounceIntensity = blendedBounceIntensity + defaultBounceIntensity * rest;
        trackBinding.range = blendedRange + defaultRange * rest;
    }

    public override void OnPlayableDestroy(Playable playable)
    {
        if (!boundLight)
            return;

        boundLight.color = defaultColor;
        boundLight.intensity = defaultIntensity;
        boundLight.bounceIntensity = defaultBounceIntensity;
        boundLight.range = defaultRange;
    }
}
