/*
 * Reads and writes post-processing effect settings on a PostProcessVolume's profile, handles
 * procedure-call actions, and shows or hides renderers across the network for this part of
 * IW_BridgeGimmick. Each Get method copies an effect's override flags and values out through ref
 * parameters. Each Exec method writes the same kind of flag and value pairs back, and always turns
 * the effect's enabled override on. The procedure-call handler forwards the call to the gimmick,
 * then starts the timelines of an IW_Timeline so that forced playback stays in step. For renderer
 * visibility, SendRendererVisibility packs two bools into a buffer, and RecieveRendererVisibility
 * unpacks them and applies them through SetRendererVisibility.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Playables;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.Action;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Reads the Screen Space Reflections settings. It uses the same parameter order as
        /// ExecScreenSpaceReflections, so its output can be passed straight back into that method.
        /// </summary>
        public static bool GetScreenSpaceReflectionPresetParameter(PostProcessVolume postVolume, ref bool bEnable, ref bool bPreset, ref uint valuePreset, ref bool bMaximumMarchDistance, ref float valueMaximumMarchDistance, ref bool bDistanceFade, ref float valueDistanceFade, ref bool bVignette, ref float valueVignette)
        {
            // Returns false for a null volume or a profile without this effect, and leaves every
            // ref argument as the caller passed it.
            if (postVolume == null || !postVolume.profile.HasSettings<ScreenSpaceReflections>())
                return false;
            ScreenSpaceReflections ssr = postVolume.profile.GetSetting<ScreenSpaceReflections>();

            // bEnable takes the enabled value itself, not its override flag, because the Exec
            // methods always force that override on and only bEnable varies.
            bEnable = ssr.enabled.value;
            bPreset = ssr.preset.overrideState;
            // The enum is widened to uint here, and ExecScreenSpaceReflections casts it back to
            // ScreenSpaceReflectionPreset, so a value read here and written there keeps its
            // meaning.
            valuePreset = (uint)ssr.preset.value;

            bMaximumMarchDistance = ssr.maximumMarchDistance.overrideState;
            valueMaximumMarchDistance = ssr.maximumMarchDistance.value;

            bDistanceFade = ssr.distanceFade.overrideState;
            valueDistanceFade = ssr.distanceFade.value;

            bVignette = ssr.vignette.overrideState;
            valueVignette = ssr.vignette.value;

            return true;
        }

        /// <summary>
        /// Reads the Vignette settings in the same parameter order as ExecPostProcessVignette, so
        /// the two methods pair up as read and write. The mode enum comes out as uint.
        /// </summary>
        public static bool GetVignetteParameter(PostProcessVolume postVolume, ref bool bEnable, ref bool bMode, ref uint valueMode, ref bool bColor, ref Color valueColor, ref bool bCenter, ref Vector2 valueCenter, ref bool bIntensity, ref float valueIntensity, ref bool bSmoothness, ref float valueSmoothness, ref bool bRoundness, ref float valueRoundness, ref bool bRounded, ref bool valueRounded)
        {
            // Returns false, with the ref arguments left unchanged, when there is no volume or no
            // Vignette in the profile.
            if (postVolume == null || !postVolume.profile.HasSettings<Vignette>())
                return false;
            Vignette vignette = postVolume.profile.GetSetting<Vignette>();

            bEnable = vignette.enabled.value;
            bMode = vignette.mode.overrideState;
            valueMode = (uint)vignette.mode.value;

            bColor = vignette.color.overrideState;
            valueColor = vignette.color.value;

            bCenter = vignette.center.overrideState;
            valueCenter = vignette.center.value;

            bIntensity = vignette.intensity.overrideState;
            valueIntensity = vignette.intensity.value;

            bSmoothness = vignette.smoothness.overrideState;
            valueSmoothness = vignette.smoothness.value;

            bRoundness = vignette.roundness.overrideState;
            valueRoundness = vignette.roundness.value;

            bRounded = vignette.rounded.overrideState;
            valueRounded = vignette.rounded.value;

            return true;
        }

        /// <summary>
        /// Writes Ambient Occlusion settings when the profile already contains that effect.
        /// Otherwise it does nothing and does not add the effect. Each b flag becomes the override
        /// state of the parameter that follows it, and the value is written even when the flag is
        /// false.
        /// </summary>
        private static void ExecAmbientOcculusion(PostProcessVolume postVolume, bool bEnable, bool bMode, uint valueMode, bool bIntensity, float valueIntensity, bool bThicknessModifier, float valueThicknessModifier, bool bColor, Color valueColor, bool bAmbientOnly, bool valueAmbientOnly)
        {
            if (postVolume != null && postVolume.profile.HasSettings<AmbientOcclusion>())
            {
                AmbientOcclusion ao = postVolume.profile.GetSetting<AmbientOcclusion>();

                // The enabled override is set to true on every call, so bEnable always takes
                // effect, whether it turns the effect on or off.
                ao.enabled.overrideState = true;
                ao.enabled.value = bEnable;

                ao.mode.overrideState = bMode;
                // valueMode is cast straight to AmbientOcclusionMode. A C# enum cast does not
                // check the range, so the number is stored as given.
                ao.mode.value = (AmbientOcclusionMode)valueMode;

                ao.intensity.overrideState = bIntensity;
                ao.intensity.value = valueIntensity;

                ao.thicknessModifier.overrideState = bThicknessModifier;
                ao.thicknessModifier.value = valueThicknessModifier;

                ao.color.overrideState = bColor;
                ao.color.value = valueColor;

                ao.ambientOnly.overrideState = bAmbientOnly;
                ao.ambientOnly.value = valueAmbientOnly;
            }
        }

        /// <summary>
        /// Writes Auto Exposure settings. Some parameter names differ from the fields they set:
        /// bExposureCompensation sets keyValue, bType sets eyeAdaptation, and bMinimum and bMaximum
        /// set minLuminance and maxLuminance.
        /// </summary>
        private static void ExecPostProcessAutoExposure(PostProcessVolume postVolume, bool bEnable, bool bFiltering, Vector2 valueFiltering, bool bMinimum, float valueMinimum, bool bMaximum, float valueMaximum, bool bExposureCompensation, float valueExposureCompensation, bool bType, uint valueType, bool bSpeedUp, float valueSpeedUp, bool bSpeedDown, float valueSpeedDown)
        {
            if (postVolume != null && postVolume.profile.HasSettings<AutoExposure>())
            {
                AutoExposure ae = postVolume.profile.GetSetting<AutoExposure>();

                ae.enabled.overrideState = true;
                ae.enabled.value = bEnable;

                ae.filtering.overrideState = bFiltering;
                ae.filtering.value = valueFiltering;

                ae.minLuminance.overrideState = bMinimum;
                ae.minLuminance.value = valueMinimum;

                ae.maxLuminance.overrideState = bMaximum;
                ae.maxLuminance.value = valueMaximum;

                ae.keyValue.overrideState = bExposureCompensation;
                ae.keyValue.value = valueExposureCompensation;

                ae.eyeAdaptation.overrideState = bType;
                // valueType is cast to EyeAdaptation in the same way the getters widen enums to
                // uint.
                ae.eyeAdaptation.value = (EyeAdaptation)valueType;

                ae.speedUp.overrideState = bSpeedUp;
                ae.speedUp.value = valueSpeedUp;

                ae.speedDown.overrideState = bSpeedDown;
                ae.speedDown.value = valueSpeedDown;
            }
        }

        /// <summary>
        /// Writes Bloom settings, one override flag and one value per field. It does nothing when
        /// the volume is null or its profile has no Bloom.
        /// </summary>
        private static void ExecPostProcessBloom(PostProcessVolume postVolume, bool bEnable, bool bIntensity, float valueIntensity, bool bThreshold, float valueThreshold, bool bSoftKnee, float valueSoftKnee, bool bClamp, float valueClamp, bool bDiffusion, float valueDiffusion, bool bAnamorphicRatio, float valueAnamorphicRatio, bool bColor, Color valueColor, bool bFastMode, bool valueFastMode)
        {
            if (postVolume != null && postVolume.profile.HasSettings<Bloom>())
            {
                Bloom b = postVolume.profile.GetSetting<Bloom>();

                b.enabled.overrideState = true;
                b.enabled.value = bEnable;

                b.intensity.overrideState = bIntensity;
                b.intensity.value = valueIntensity;

                b.threshold.overrideState = bThreshold;
                b.threshold.value = valueThreshold;

                b.softKnee.overrideState = bSoftKnee;
                b.softKnee.value = valueSoftKnee;

                b.clamp.overrideState = bClamp;
                b.clamp.value = valueClamp;

                b.diffusion.overrideState = bDiffusion;
                b.diffusion.value = valueDiffusion;

                b.anamorphicRatio.overrideState = bAnamorphicRatio;
                b.anamorphicRatio.value = valueAnamorphicRatio;

                b.color.overrideState = bColor;
                b.color.value = valueColor;

                b.fastMode.overrideState = bFastMode;
                b.fastMode.value = valueFastMode;
            }
        }

        /// <summary>
        /// Writes Chromatic Aberration's intensity and fast mode. As with the other Exec methods,
        /// the enabled override is forced on.
        /// </summary>
        private static void ExecPostProcessChromaticAberration(PostProcessVolume postVolume, bool bEnable, bool bIntensity, float valueIntensity, bool bFastMode, bool valueFastMode)
        {
            if (postVolume != null && postVolume.profile.HasSettings<ChromaticAberration>())
            {
                ChromaticAberration ca = postVolume.profile.GetSetting<ChromaticAberration>();

                ca.enabled.overrideState = true;
                ca.enabled.value = bEnable;

                ca.intensity.overrideState = bIntensity;
                ca.intensity.value = valueIntensity;

                ca.fastMode.overrideState = bFastMode;
                ca.fastMode.value = valueFastMode;
            }
        }

        /// <summary>
        /// Writes Depth of Field settings. The bMaxBlurSize and valueMaxBlurSize pair sets the
        /// kernelSize field, with the uint cast to KernelSize.
        /// </summary>
        private static void ExecDepthOfField(PostProcessVolume postVolume, bool bEnable, bool bFocusDistance, float valueFocusDistance, bool bAperture, float valueAperture, bool bFocalLength, float valueFocalLength, bool bMaxBlurSize, uint valueMaxBlurSize)
        {
            if (postVolume != null && postVolume.profile.HasSettings<DepthOfField>())
            {
                DepthOfField d = postVolume.profile.GetSetting<DepthOfField>();

                d.enabled.overrideState = true;
                d.enabled.value = bEnable;

                d.focusDistance.overrideState = bFocusDistance;
                d.focusDistance.value = valueFocusDistance;

                d.aperture.overrideState = bAperture;
                d.aperture.value = valueAperture;

                d.focalLength.overrideState = bFocalLength;
                d.focalLength.value = valueFocalLength;

                d.kernelSize.overrideState = bMaxBlurSize;
                d.kernelSize.value = (KernelSize)valueMaxBlurSize;
            }
        }

        /// <summary>
        /// Writes Grain settings. The luminance-contribution pair sets the field named lumContrib.
        /// </summary>
        private static void ExecPostProcessGrain(PostProcessVolume postVolume, bool bEnable, bool bColored, bool valueColored, bool bIntensity, float valueIntensity, bool bSize, float valueSize, bool bLuminanceContribution, float valueLuminanceContribution)
        {
            if (postVolume != null && postVolume.profile.HasSettings<Grain>())
            {
                Grain g = postVolume.profile.GetSetting<Grain>();

                g.enabled.overrideState = true;
                g.enabled.value = bEnable;

                g.colored.overrideState = bColored;
                g.colored.value = valueColored;

                g.intensity.overrideState = bIntensity;
                g.intensity.value = valueIntensity;

                g.size.overrideState = bSize;
                g.size.value = valueSize;

                g.lumContrib.overrideState = bLuminanceContribution;
                g.lumContrib.value = valueLuminanceContribution;
            }
        }

        /// <summary>
        /// Writes Lens Distortion settings. The X and Y multiplier pairs set intensityX and
        /// intensityY, and the Center_X and Center_Y pairs set centerX and centerY.
        /// </summary>
        private static void ExecPostProcessLensDistortion(PostProcessVolume postVolume, bool bEnable, bool bIntensity, float valueIntensity, bool bX_Multiplier, float valueX_Multiplier, bool bY_Multiplier, float valueY_Multiplier, bool bCenter_X, float valueCenter_X, bool bCenter_Y, float valueCenter_Y, bool bScale, float valueScale)
        {
            if (postVolume != null && postVolume.profile.HasSettings<LensDistortion>())
            {
                LensDistortion ld = postVolume.profile.GetSetting<LensDistortion>();

                ld.enabled.overrideState = true;
                ld.enabled.value = bEnable;

                ld.intensity.overrideState = bIntensity;
                ld.intensity.value = valueIntensity;

                ld.intensityX.overrideState = bX_Multiplier;
                ld.intensityX.value = valueX_Multiplier;

                ld.intensityY.overrideState = bY_Multiplier;
                ld.intensityY.value = valueY_Multiplier;

                ld.centerX.overrideState = bCenter_X;
                ld.centerX.value = valueCenter_X;

                ld.centerY.overrideState = bCenter_Y;
                ld.centerY.value = valueCenter_Y;

                ld.scale.overrideState = bScale;
                ld.scale.value = valueScale;
            }
        }

        /// <summary>
        /// Writes Motion Blur's shutter angle and sample count. The sample count is an int, unlike
        /// the uint enum parameters used in the other methods.
        /// </summary>
        private static void ExecPostProcessMotionBlur(PostProcessVolume postVolume, bool bEnable, bool bShutterAngle, float valueShutterAngle, bool bSampleCount, int valueSampleCount)
        {
            if (postVolume != null && postVolume.profile.HasSettings<MotionBlur>())
            {
                MotionBlur m = postVolume.profile.GetSetting<MotionBlur>();

                m.enabled.overrideState = true;
                m.enabled.value = bEnable;

                m.shutterAngle.overrideState = bShutterAngle;
                m.shutterAngle.value = valueShutterAngle;

                m.sampleCount.overrideState = bSampleCount;
                m.sampleCount.value = valueSampleCount;
            }
        }

        /// <summary>
        /// Writes Screen Space Reflections and is the counterpart of
        /// GetScreenSpaceReflectionPresetParameter. Passing that method's outputs in restores the
        /// same flags and values, except that the enabled override ends up true.
        /// </summary>
        private static void ExecScreenSpaceReflections(PostProcessVolume postVolume, bool bEnable, bool bPreset, uint valuePreset, bool bMaximumMarchDistance, float valueMaximumMarchDistance, bool bDistanceFade, float valueDistanceFade, bool bVignette, float valueVignette)
        {
            if (postVolume != null && postVolume.profile.HasSettings<ScreenSpaceReflections>())
            {
                ScreenSpaceReflections ssr = postVolume.profile.GetSetting<ScreenSpaceReflections>();

                ssr.enabled.overrideState = true;
                ssr.enabled.value = bEnable;

                ssr.preset.overrideState = bPreset;
                ssr.preset.value = (ScreenSpaceReflectionPreset)valuePreset;

                ssr.maximumMarchDistance.overrideState = bMaximumMarchDistance;
                ssr.maximumMarchDistance.value = valueMaximumMarchDistance;

                ssr.distanceFade.overrideState = bDistanceFade;
                ssr.distanceFade.value = valueDistanceFade;

                ssr.vignette.overrideState = bVignette;
                ssr.vignette.value = valueVignette;
            }
        }

        /// <summary>
        /// Writes Vignette settings and is the counterpart of GetVignetteParameter. valueMode is
        /// cast back to VignetteMode.
        /// </summary>
        private static void ExecPostProcessVignette(PostProcessVolume postVolume, bool bEnable, bool bMode, uint valueMode, bool bColor, Color valueColor, bool bCenter, Vector2 valueCenter, bool bIntensity, float valueIntensity, bool bSmoothness, float valueSmoothness, bool bRoundness, float valueRoundness, bool bRounded, bool valueRounded)
        {
            if (postVolume != null && postVolume.profile.HasSettings<Vignette>())
            {
                Vignette v = postVolume.profile.GetSetting<Vignette>();

                v.enabled.overrideState = true;
                v.enabled.value = bEnable;

                v.mode.overrideState = bMode;
                v.mode.value = (VignetteMode)valueMode;

                v.color.overrideState = bColor;
                v.color.value = valueColor;

                v.center.overrideState = bCenter;
                v.center.value = valueCenter;

                v.intensity.overrideState = bIntensity;
                v.intensity.value = valueIntensity;

                v.smoothness.overrideState = bSmoothness;
                v.smoothness.value = valueSmoothness;

                v.roundness.overrideState = bRoundness;
                v.roundness.value = valueRoundness;

                v.rounded.overrideState = bRounded;
                v.rounded.value = valueRounded;
            }
        }

        // 外部からの手続き呼び出し
        private void ExecuteProcedureCallAction(IW_GimmickBase gimmick, IW_GimmickAction_ProcedureCall rThis)
        {
            // The gimmick receives the call with all three parameter arrays before the timeline
            // handling below runs, so every method, Timeline included, reaches
            // ReceiveProcedureCall first.
            gimmick.ReceiveProcedureCall(rThis.method, rThis.parameterInteger, rThis.parameterFloat, rThis.parameterString);
			
			//強制タイムライン再生の同期を取る為に移植
            IW_GimmickAction_ProcedureCall.CallMethod method = rThis.method;
			// Timeline playback is started here only for the Timeline method, and only when the
			// target gimmick is an IW_Timeline.
			if (method == IW_GimmickAction_ProcedureCall.CallMethod.Timeline)
			{
				if (gimmick is IW_Timeline)
				{
					// Scans the action clusters registered under the EventArrived trigger. Null
					// entries are skipped, and each Timeline action found is played, so several
					// directors can start from one call.
					foreach (IW_GimmickActionCluster action in gimmick.GetUnderTriggerAction(IW_GimmickTriggerType.EventArrived))
					{
						if (action != null)
						{
							if (action.GetActionType() == IW_GimmickActionType.Timeline)
							{
								// GetActionType reporting Timeline is what makes this as-cast
								// produce an IW_GimmickAction_Timeline, and the director it
								// returns is then used without a null check.
								PlayableDirector director = (action as IW_GimmickAction_Timeline).GetPlayableDirector();
								// The start value is the first float parameter, or 0 when the
								// array is null or empty. For example, parameterFloat {2.5f, 7f}
								// passes 2.5, and an empty array passes 0.0. The sync component is
								// looked up on the director's own GameObject.
								OperateTimeline(gimmick, director, director.GetComponent<IW_GimmickSynchronize>(), IW_GimmickAction_Timeline.TimelineAction.Play, rThis.parameterFloat != null && rThis.parameterFloat.Length > 0 ? rThis.parameterFloat[0] : 0.0f);
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Sets enabled on each Renderer component attached directly to obj. Renderers on child
        /// objects are not found by GetComponents and stay as they are. A null obj does nothing.
        /// </summary>
        private void SetRendererVisibility(GameObject obj, bool isOn)
        {
            if (obj != null)
            {
                foreach (Renderer render in obj.GetComponents<Renderer>())
                {
                    if (render != null)
                        render.enabled = isOn;
                }
            }
        }

        /// <summary>
        /// Sends a visibility change to other clients through the object's IW_GimmickSynchronize
        /// instead of applying it here. isBroadCast is passed through unchanged to SendSynchronize.
        /// </summary>
        private void SendRendererVisibility(GameObject obj, bool isOn, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize gs = GetGimmickSynchronize(obj);
                // Unity's bool conversion on the component treats a missing or destroyed
                // IW_GimmickSynchronize as false, which leads to the warning below.
                if (gs)
                {
                    // The buffer length comes from GetSynchroDataSize for RendererVisibility. The
                    // code writes a validity flag at offset 0 and the visibility at offset 1, and
                    // RecieveRendererVisibility reads the same offsets.
                    var data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.RendererVisibility)];
                    MrsGen.set_bool(data, 0, true);
                    MrsGen.set_bool(data, 1, isOn);
                    SendSynchronize(gs, IW_GimmickActionType.RendererVisibility, data, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_RendererVisibility : " + obj);
                }
            }
        }

        /// <summary>
        /// Applies a received visibility packet to the GameObject that owns the sync component.
        /// </summary>
        private void RecieveRendererVisibility(IW_GimmickSynchronize obj, byte[] data)
        {
            // The visibility in the second slot is applied only when the flag at offset 0 reads
            // true. Packets built by SendRendererVisibility always set that flag.
            if (MrsGen.get_bool(data, 0) == true)
            {
                bool isOn = MrsGen.get_bool(data, 1);

                SetRendererVisibility(obj.gameObject, isOn);
            }
        }
    }
}
