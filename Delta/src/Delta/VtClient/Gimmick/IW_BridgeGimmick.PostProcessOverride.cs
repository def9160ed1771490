/*
 * Prepares a post-processing gimmick action from a live PostProcessVolume and then fires the
 * gimmick with it. OverridePostProcessAction is the entry point. It looks up the volume and an
 * IW_GimmickSynchronize on the given object, has CopyFromPostProcessVolume load each effect the
 * volume's profile holds into the action, changes at most one parameter of one effect, and hands
 * the action to ExecuteTrigger. CopyFromPostProcessVolume works effect by effect through paired
 * Get and Set helpers, with locals carrying each value between them. The action object is the
 * state shared by every step, and the copy has to come before the single-parameter write.
 */
using UnityEngine;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;

namespace Delta.VtClient.Gimmick
{
	/// <summary>
	/// ギミックの通常Triggerでは対応できないものを対応するもの
	/// </summary>
	public partial class IW_BridgeGimmick : MonoBehaviour
	{
		#region PostProcess

		/// <summary>
		/// Sets one post-processing parameter on a gimmick action and then runs the gimmick's
		/// trigger. The action first receives the current settings of the PostProcessVolume on
		/// postObj. Then the single parameter chosen by target and selectParam is overwritten.
		/// Which argument carries the value depends on the parameter: bParam for switches, uiParam
		/// for modes, types, presets and MaxBlurSize, iParam for the motion blur sample count,
		/// fParam for most scalars, v2Param for auto
		/// exposure filtering and vignette center, and colorParam for colors.
		/// </summary>
		public void OverridePostProcessAction(IW_GimmickBase gimmick, GameObject postObj, IW_GimmickAction_PostProcess action,
			IW_GimmickAction_PostProcess.PostProcessTargetFlag target, uint selectParam, bool bParam,
			int iParam, uint uiParam, float fParam, Vector2 v2Param, Vector3 v3Param, Vector4 v4Param, Color colorParam)
		{
			// Both components are read from postObj itself through GetComponent, not from its
			// children. The synchronize component is fetched only so that its absence stops the
			// call.
			var postVolume = postObj.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
			var gimmickSynchronize = postObj.GetComponent<IW_GimmickSynchronize>();
			// Returns before touching action or running the trigger when either component is
			// absent, and one warning line covers both cases.
			if (postVolume == null || gimmickSynchronize == null)
			{
				Debug.LogWarning("PostProcessVolume is null");
				return;
			}

			// Loads the volume's current settings into the action first. That way every field the
			// switch below does not touch keeps the value the volume has now, and the switch's one
			// write lands on top of that state.
			CopyFromPostProcessVolume(postVolume, action);

			// A case matches only when target holds exactly one of the listed flag values, so a
			// combined or unknown value falls to default. Example: target BLOOM, with selectParam
			// cast to Bloom_Param.INTENSITY and fParam 2.5, sets bloom_intensity_override to true
			// and bloom_intensity_value to 2.5. The other bloom fields stay as copied.
			switch (target)
			{
				case IW_GimmickAction_PostProcess.PostProcessTargetFlag.AMBIENT_OCCULUSION:
					// The OR adds this effect's bit to postProcessTarget without clearing any bits
					// already set on the action.
					action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.AMBIENT_OCCULUSION;
					// selectParam is cast to this effect's own parameter enum. A value that
					// matches no inner case changes no parameter, yet the bit set above stays and
					// the trigger still runs.
					switch ((IW_GimmickAction_PostProcess.AmbientOcclusion_Param)selectParam)
					{
						// In every effect, ENABLE is the one case that writes the enable field
						// directly from bParam and raises no override flag. Every other case sets
						// its _override flag to true before storing the value.
						case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.ENABLE: action.ambientOcculusion_enable = bParam; break;
						// The mode arrives as uiParam and is stored as uint, the same form the
						// copy step uses for this enum-backed value.
						case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.MODE: action.ambientOcculusion_Mode_override = true; action.ambientOcculusion_Mode_value = uiParam; break;
						case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.INTENSITY: action.ambientOcculusion_intensity_override = true; action.ambientOcculusion_intensity_value = fParam; break;
						case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.THICKNESS_MODIFIER: action.ambientOcculusion_thicknessModifier_override = true; action.ambientOcculusion_thicknessModifier_value = fParam; break;
						case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.COLOR: action.ambientOcculusion_Color_override = true; action.ambientOcculusion_Color_value = colorParam; break;
						// AMBIENTONLY reuses bParam, so it and ENABLE take the same argument and
						// only selectParam tells them apart.
						case IW_GimmickAction_PostProcess.AmbientOcclusion_Param.AMBIENTONLY: action.ambientOcculusion_AmbientOnly_override = true; action.ambientOcculusion_AmbientOnly_value = bParam; break;
					}
					break;
				case IW_GimmickAction_PostProcess.PostProcessTargetFlag.AUTO_EXPOSURE:
					// Same shape as ambient occlusion: add the bit, then pick one auto exposure
					// parameter by selectParam.
					action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.AUTO_EXPOSURE;
					switch ((IW_GimmickAction_PostProcess.AutoExposure_Param)selectParam)
					{
						case IW_GimmickAction_PostProcess.AutoExposure_Param.ENABLE: action.autoExposure_enable = bParam; break;
						// FILTERING is the only auto exposure value taken from v2Param. MINIMUM,
						// MAXIMUM, compensation and both speeds use fParam, and TYPE uses uiParam.
						case IW_GimmickAction_PostProcess.AutoExposure_Param.FILTERING: action.autoExposure_filtering_override = true; action.autoExposure_filtering_value = v2Param; break;
						case IW_GimmickAction_PostProcess.AutoExposure_Param.MINIMUM: action.autoExposure_Minimum_override = true; action.autoExposure_Minimum_value = fParam; break;
						case IW_GimmickAction_PostProcess.AutoExposure_Param.MAXIMUM: action.autoExposure_Maximum_override = true; action.autoExposure_Maximum_value = fParam; break;
						case IW_GimmickAction_PostProcess.AutoExposure_Param.EXPOSURECOMPENSATION: action.autoExposure_ExposureCompensation_override = true; action.autoExposure_ExposureCompensation_value = fParam; break;
						case IW_GimmickAction_PostProcess.AutoExposure_Param.TYPE: action.autoExposure_Type_override = true; action.autoExposure_Type_value = uiParam; break;
						case IW_GimmickAction_PostProcess.AutoExposure_Param.SPEEDUP: action.autoExposure_SpeedUp_override = true; action.autoExposure_SpeedUp_value = fParam; break;
						case IW_GimmickAction_PostProcess.AutoExposure_Param.SPEEDDOWN: action.autoExposure_SpeedDown_override = true; action.autoExposure_SpeedDown_value = fParam; break;
					}
					break;
				case IW_GimmickAction_PostProcess.PostProcessTargetFlag.BLOOM:
					action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.BLOOM;
					// Every bloom scalar comes from fParam. COLOR uses colorParam, and FASTMODE
					// reuses bParam as ENABLE does.
					switch ((IW_GimmickAction_PostProcess.Bloom_Param)selectParam)
					{
						case IW_GimmickAction_PostProcess.Bloom_Param.ENABLE: action.bloom_enable = bParam; break;
						case IW_GimmickAction_PostProcess.Bloom_Param.INTENSITY: action.bloom_intensity_override = true; action.bloom_intensity_value = fParam; break;
						case IW_GimmickAction_PostProcess.Bloom_Param.THRESHOLD: action.bloom_threshold_override = true; action.bloom_threshold_value = fParam; break;
						case IW_GimmickAction_PostProcess.Bloom_Param.SOFTKNEE: action.bloom_softKnee_override = true; action.bloom_softKnee_value = fParam; break;
						case IW_GimmickAction_PostProcess.Bloom_Param.CLAMP: action.bloom_clamp_override = true; action.bloom_clamp_value = fParam; break;
						case IW_GimmickAction_PostProcess.Bloom_Param.DIFFUSION: action.bloom_diffusion_override = true; action.bloom_diffusion_value = fParam; break;
						case IW_GimmickAction_PostProcess.Bloom_Param.ANAMORPHICRATIO: action.bloom_anamorphicRatio_override = true; action.bloom_anamorphicRatio_value = fParam; break;
						case IW_GimmickAction_PostProcess.Bloom_Param.COLOR: action.bloom_color_override = true; action.bloom_color_value = colorParam; break;
						case IW_GimmickAction_PostProcess.Bloom_Param.FASTMODE: action.bloom_fastMode_override = true; action.bloom_fastMode_value = bParam; break;
					}
					break;
				case IW_GimmickAction_PostProcess.PostProcessTargetFlag.CHROMATIC_ABERRATION:
					action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.CHROMATIC_ABERRATION;
					// Chromatic aberration has three selectable parameters: the enable switch, a
					// float intensity and a bool fast mode.
					switch ((IW_GimmickAction_PostProcess.ChromaticAberration_Param)selectParam)
					{
						case IW_GimmickAction_PostProcess.ChromaticAberration_Param.ENABLE: action.chromaticAberration_enable = bParam; break;
						case IW_GimmickAction_PostProcess.ChromaticAberration_Param.INTENSITY: action.chromaticAberration_intensity_override = true; action.chromaticAberration_intensity_value = fParam; break;
						case IW_GimmickAction_PostProcess.ChromaticAberration_Param.FASTMODE: action.chromaticAberration_fastMode_override = true; action.chromaticAberration_fastMode_value = bParam; break;
					}
					break;
				case IW_GimmickAction_PostProcess.PostProcessTargetFlag.DEPTH_OF_FIELD:
					action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.DEPTH_OF_FIELD;
					// FOCUSDISTANCE, APERTURE and FOCALLENGTH are floats from fParam.
					switch ((IW_GimmickAction_PostProcess.DepthOfField_Param)selectParam)
					{
						case IW_GimmickAction_PostProcess.DepthOfField_Param.ENABLE: action.depthOfField_enable = bParam; break;
						case IW_GimmickAction_PostProcess.DepthOfField_Param.FOCUSDISTANCE: action.depthOfField_FocusDistance_override = true; action.depthOfField_FocusDistance_value = fParam; break;
						case IW_GimmickAction_PostProcess.DepthOfField_Param.APERTURE: action.depthOfField_Aperture_override = true; action.depthOfField_Aperture_value = fParam; break;
						case IW_GimmickAction_PostProcess.DepthOfField_Param.FOCALLENGTH: action.depthOfField_FocalLength_override = true; action.depthOfField_FocalLength_value = fParam; break;
						// MaxBlurSize is enum-backed, so it takes uiParam where the other depth of
						// field values take fParam.
						case IW_GimmickAction_PostProcess.DepthOfField_Param.MAXBLURSIZE: action.depthOfField_MaxBlurSize_override = true; action.depthOfField_MaxBlurSize_value = uiParam; break;
					}
					break;
				case IW_GimmickAction_PostProcess.PostProcessTargetFlag.GRAIN:
					action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.GRAIN;
					// COLORED is a bool override taken from bParam. The remaining grain values are
					// floats from fParam.
					switch ((IW_GimmickAction_PostProcess.Grain_Param)selectParam)
					{
						case IW_GimmickAction_PostProcess.Grain_Param.ENABLE: action.grain_enable = bParam; break;
						case IW_GimmickAction_PostProcess.Grain_Param.COLORED: action.grain_Colored_override = true; action.grain_Colored_value = bParam; break;
						case IW_GimmickAction_PostProcess.Grain_Param.INTENSITY: action.grain_Intensity_override = true; action.grain_Intensity_value = fParam; break;
						case IW_GimmickAction_PostProcess.Grain_Param.SIZE: action.grain_Size_override = true; action.grain_Size_value = fParam; break;
						case IW_GimmickAction_PostProcess.Grain_Param.LUMINANCECONTRIBUTION: action.grain_LuminanceContribution_override = true; action.grain_LuminanceContribution_value = fParam; break;
					}
					break;
				case IW_GimmickAction_PostProcess.PostProcessTargetFlag.LENS_DISTORTION:
					action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.LENS_DISTORTION;
					// Each lens distortion value, including each center coordinate, is a separate
					// float from fParam. The center is set one axis per call, not as a vector.
					switch ((IW_GimmickAction_PostProcess.LensDistortion_Param)selectParam)
					{
						case IW_GimmickAction_PostProcess.LensDistortion_Param.ENABLE: action.lensDistortion_enable = bParam; break;
						case IW_GimmickAction_PostProcess.LensDistortion_Param.INTENSITY: action.lensDistortion_Intensity_override = true; action.lensDistortion_Intensity_value = fParam; break;//float
						case IW_GimmickAction_PostProcess.LensDistortion_Param.X_MULTIPLIER: action.lensDistortion_X_Multiplier_override = true; action.lensDistortion_X_Multiplier_value = fParam; break;//float
						case IW_GimmickAction_PostProcess.LensDistortion_Param.Y_MULTIPLIER: action.lensDistortion_Y_Multiplier_override = true; action.lensDistortion_Y_Multiplier_value = fParam; break;//float
						case IW_GimmickAction_PostProcess.LensDistortion_Param.CENTER_X: action.lensDistortion_Center_X_override = true; action.lensDistortion_Center_X_value = fParam; break;//float
						case IW_GimmickAction_PostProcess.LensDistortion_Param.CENTER_Y: action.lensDistortion_Center_Y_override = true; action.lensDistortion_Center_Y_value = fParam; break;//float
						case IW_GimmickAction_PostProcess.LensDistortion_Param.SCALE: action.lensDistortion_Scale_override = true; action.lensDistortion_Scale_value = fParam; break;//float
					}
					break;
				case IW_GimmickAction_PostProcess.PostProcessTargetFlag.MOTION_BLUR:
					action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.MOTION_BLUR;
					// Motion blur mixes argument types: the shutter angle is a float and the
					// sample count an int.
					switch ((IW_GimmickAction_PostProcess.Motionblur_Param)selectParam)
					{
						case IW_GimmickAction_PostProcess.Motionblur_Param.ENABLE: action.motionblur_enable = bParam; break;
						case IW_GimmickAction_PostProcess.Motionblur_Param.SHUTTERANGLE: action.motionblur_ShutterAngle_override = true; action.motionblur_ShutterAngle_value = fParam; break;//float
						// SAMPLECOUNT is the only case in the whole switch that reads iParam.
						case IW_GimmickAction_PostProcess.Motionblur_Param.SAMPLECOUNT: action.motionblur_SampleCount_override = true; action.motionblur_SampleCount_value = iParam; break;//int
					}
					break;
				case IW_GimmickAction_PostProcess.PostProcessTargetFlag.SSR:
					action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.SSR;
					switch ((IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param)selectParam)
					{
						case IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param.ENABLE: action.screenSpaceReflections_enable = bParam; break;
						// PRESET is enum-backed and arrives as uiParam.
						case IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param.PRESET: action.screenSpaceReflections_Preset_override = true; action.screenSpaceReflections_Preset_value = uiParam; break;
						// These three take fParam, matching the float form the copy step reads
						// them in.
						case IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param.MAXIMUM_MARCH_DISTANCE: action.screenSpaceReflections_MaximumMarchDistance_override = true; action.screenSpaceReflections_MaximumMarchDistance_value = fParam; break;
						case IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param.DISTANCE_FADE: action.screenSpaceReflections_DistanceFade_override = true; action.screenSpaceReflections_DistanceFade_value = fParam; break;
						case IW_GimmickAction_PostProcess.ScreenSpaceReflections_Param.VIGNETTE: action.screenSpaceReflections_Vignette_override = true; action.screenSpaceReflections_Vignette_value = fParam; break;
					}
					break;
				case IW_GimmickAction_PostProcess.PostProcessTargetFlag.VIGNETTE:
					action.postProcessTarget |= IW_GimmickAction_PostProcess.PostProcessTargetFlag.VIGNETTE;
					// Vignette draws on the widest range of arguments: uiParam, colorParam,
					// v2Param, fParam and bParam.
					switch ((IW_GimmickAction_PostProcess.Vignette_Param)selectParam)
					{
						case IW_GimmickAction_PostProcess.Vignette_Param.ENABLE: action.vignette_enable = bParam; break;
						case IW_GimmickAction_PostProcess.Vignette_Param.MODE: action.vignette_Mode_override = true; action.vignette_Mode_value = uiParam; break;
						case IW_GimmickAction_PostProcess.Vignette_Param.COLOR: action.vignette_color_override = true; action.vignette_color_value = colorParam; break;
						// CENTER takes the whole v2Param at once, where lens distortion sets its
						// center one float at a time.
						case IW_GimmickAction_PostProcess.Vignette_Param.CENTER: action.vignette_Center_override = true; action.vignette_Center_value = v2Param; break;
						case IW_GimmickAction_PostProcess.Vignette_Param.INTENSITY: action.vignette_Intensity_override = true; action.vignette_Intensity_value = fParam; break;
						case IW_GimmickAction_PostProcess.Vignette_Param.SMOOTHNESS: action.vignette_Smoothness_override = true; action.vignette_Smoothness_value = fParam; break;
						case IW_GimmickAction_PostProcess.Vignette_Param.ROUNDNESS: action.vignette_Roundness_override = true; action.vignette_Roundness_value = fParam; break;
						// ROUNDED reuses bParam, as ENABLE does.
						case IW_GimmickAction_PostProcess.Vignette_Param.ROUNDED: action.vignette_Rounded_override = true; action.vignette_Rounded_value = bParam; break;
					}
					break;
				// No bit is added to postProcessTarget here, unlike every matched case, so action
				// holds only what the copy step loaded and whatever it carried before the call.
				default:
					break;
			}

			// Runs whether or not any case matched, passing gimmick together with the prepared
			// action.
			ExecuteTrigger(gimmick, action);
		}

		/// <summary>
		/// Static, so it needs no IW_BridgeGimmick instance and can fill any action from any
		/// volume. An effect is handled only when the volume's profile has settings for it. An
		/// effect absent from the profile leaves that part of action as it was. Each effect block
		/// is independent of the others.
		/// </summary>
		public static void CopyFromPostProcessVolume(
			UnityEngine.Rendering.PostProcessing.PostProcessVolume postVolume,
			IW_GimmickAction_PostProcess action)
		{
			// A null volume leaves action unchanged. OverridePostProcessAction checks for null
			// before calling, so this return matters only for other callers.
			if (postVolume == null)
			{
				return;
			}

			// The locals start at neutral defaults and are passed by ref, so the Get helper can
			// overwrite them with the volume's values before they go to the action.
			if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.AmbientOcclusion>())
			{
				bool ambientOcculusion_enable = false;
				// The mode is held as uint rather than as the enum named in the trailing note,
				// matching the uiParam form used in the override path.
				bool ambientOcculusion_Mode_override = false; uint ambientOcculusion_Mode_value = 0;//UnityEngine.Rendering.PostProcessing.AmbientOcclusionMode
				bool ambientOcculusion_intensity_override = false; float ambientOcculusion_intensity_value = 0;//float
				bool ambientOcculusion_thicknessModifier_override = false; float ambientOcculusion_thicknessModifier_value = 0;//float
				// The color defaults to black here, where bloom defaults to white. A default
				// reaches the action only if the Get helper leaves that local unwritten and still
				// returns true.
				bool ambientOcculusion_Color_override = false; Color ambientOcculusion_Color_value = Color.black;//Color
				bool ambientOcculusion_AmbientOnly_override = false; bool ambientOcculusion_AmbientOnly_value = false;//bool

				// For the first four effects, the Set call depends on the Get helper's bool
				// result. When the helper returns false, the action keeps whatever ambient
				// occlusion values it had before.
				if (GetAmbientOcculusionParam(postVolume,
					ref ambientOcculusion_enable,
					ref ambientOcculusion_Mode_override, ref ambientOcculusion_Mode_value,
					ref ambientOcculusion_intensity_override, ref ambientOcculusion_intensity_value,
					ref ambientOcculusion_thicknessModifier_override, ref ambientOcculusion_thicknessModifier_value,
					ref ambientOcculusion_Color_override, ref ambientOcculusion_Color_value,
					ref ambientOcculusion_AmbientOnly_override, ref ambientOcculusion_AmbientOnly_value))
				{
					action.SetAmbientOcculusion(
						ambientOcculusion_enable,
						ambientOcculusion_Mode_override, ambientOcculusion_Mode_value,
						ambientOcculusion_intensity_override, ambientOcculusion_intensity_value,
						ambientOcculusion_thicknessModifier_override, ambientOcculusion_thicknessModifier_value,
						ambientOcculusion_Color_override, ambientOcculusion_Color_value,
						ambientOcculusion_AmbientOnly_override, ambientOcculusion_AmbientOnly_value);
				}
			}

			// Same guarded pattern as ambient occlusion: SetAutoExposureParameter runs only when
			// GetAutoExposureParam returns true.
			if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.AutoExposure>())
			{
				bool autoExposure_enable = false;
				// Filtering is the one two-component value among the auto exposure settings,
				// matching v2Param in the override path.
				bool autoExposure_filtering_override = false; Vector2 autoExposure_filtering_value = Vector2.zero;//Vector2
				bool autoExposure_Minimum_override = false; float autoExposure_Minimum_value = 0;//float
				bool autoExposure_Maximum_override = false; float autoExposure_Maximum_value = 0;//float
				bool autoExposure_ExposureCompensation_override = false; float autoExposure_ExposureCompensation_value = 0;//float
				bool autoExposure_Type_override = false; uint autoExposure_Type_value = 0;//UnityEngine.Rendering.PostProcessing.AutoExposureType
				bool autoExposure_SpeedUp_override = false; float autoExposure_SpeedUp_value = 0;//float
				// SpeedUp and SpeedDown are separate floats, each with its own override flag.
				bool autoExposure_SpeedDown_override = false; float autoExposure_SpeedDown_value = 0;//float

				if (GetAutoExposureParam(postVolume,
					ref autoExposure_enable,
					ref autoExposure_filtering_override, ref autoExposure_filtering_value,
					ref autoExposure_Minimum_override, ref autoExposure_Minimum_value,
					ref autoExposure_Maximum_override, ref autoExposure_Maximum_value,
					ref autoExposure_ExposureCompensation_override, ref autoExposure_ExposureCompensation_value,
					ref autoExposure_Type_override, ref autoExposure_Type_value,
					ref autoExposure_SpeedUp_override, ref autoExposure_SpeedUp_value,
					ref autoExposure_SpeedDown_override, ref autoExposure_SpeedDown_value))
				{
					action.SetAutoExposureParameter(
						autoExposure_enable,
						autoExposure_filtering_override, autoExposure_filtering_value,
						autoExposure_Minimum_override, autoExposure_Minimum_value,
						autoExposure_Maximum_override, autoExposure_Maximum_value,
						autoExposure_ExposureCompensation_override, autoExposure_ExposureCompensation_value,
						autoExposure_Type_override, autoExposure_Type_value,
						autoExposure_SpeedUp_override, autoExposure_SpeedUp_value,
						autoExposure_SpeedDown_override, autoExposure_SpeedDown_value);
				}
			}

			// Bloom follows the same guarded pattern, with eight override and value pairs after
			// the enable flag.
			if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.Bloom>())
			{
				bool bloom_enable = false;

				bool bloom_intensity_override = false; float bloom_intensity_value = 0;//float
				bool bloom_threshold_override = false; float bloom_threshold_value = 0;//float
				bool bloom_softKnee_override = false; float bloom_softKnee_value = 0;//float
				bool bloom_clamp_override = false; float bloom_clamp_value = 0;//float
				bool bloom_diffusion_override = false; float bloom_diffusion_value = 0;//float
				bool bloom_anamorphicRatio_override = false; float bloom_anamorphicRatio_value = 0;//float
				// The bloom color starts at white rather than black.
				bool bloom_color_override = false; Color bloom_color_value = Color.white;//Color
				bool bloom_fastMode_override = false; bool bloom_fastMode_value = false;//bool

				if (GetPostProcessBloomParam(postVolume,
					ref bloom_enable,
					ref bloom_intensity_override, ref bloom_intensity_value,
					ref bloom_threshold_override, ref bloom_threshold_value,
					ref bloom_softKnee_override, ref bloom_softKnee_value,
					ref bloom_clamp_override, ref bloom_clamp_value,
					ref bloom_diffusion_override, ref bloom_diffusion_value,
					ref bloom_anamorphicRatio_override, ref bloom_anamorphicRatio_value,
					ref bloom_color_override, ref bloom_color_value,
					ref bloom_fastMode_override, ref bloom_fastMode_value))
				{
					action.SetBloomParameter(
						bloom_enable,
						bloom_intensity_override, bloom_intensity_value,
						bloom_threshold_override, bloom_threshold_value,
						bloom_softKnee_override, bloom_softKnee_value,
						bloom_clamp_override, bloom_clamp_value,
						bloom_diffusion_override, bloom_diffusion_value,
						bloom_anamorphicRatio_override, bloom_anamorphicRatio_value,
						bloom_color_override, bloom_color_value,
						bloom_fastMode_override, bloom_fastMode_value
						);
				}
			}

			// Chromatic aberration is the last effect whose setter depends on the helper's result.
			// From depth of field on, the setter is called directly.
			if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.ChromaticAberration>())
			{
				bool chromaticAberration_enable = false;
				bool chromaticAberration_intensity_override = false; float chromaticAberration_intensity_value = 0;//float
				bool chromaticAberration_fastMode_override = false; bool chromaticAberration_fastMode_value = false;//bool

				// The setter runs only when this helper returns true.
				if (GetChromaticAberrationParameter(postVolume,
					ref chromaticAberration_enable,
					ref chromaticAberration_intensity_override, ref chromaticAberration_intensity_value,
					ref chromaticAberration_fastMode_override, ref chromaticAberration_fastMode_value))
				{
					action.SetChromaticAberrationParameter(
						chromaticAberration_enable,
						chromaticAberration_intensity_override, chromaticAberration_intensity_value,
						chromaticAberration_fastMode_override, chromaticAberration_fastMode_value);
				}
			}

			if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.DepthOfField>())
			{
				bool depthOfField_enable = false;
				bool depthOfField_FocusDistance_override = false; float depthOfField_FocusDistance_value = 0;//float
				bool depthOfField_Aperture_override = false; float depthOfField_Aperture_value = 0;//float
				bool depthOfField_FocalLength_override = false; float depthOfField_FocalLength_value = 0;//float
				// MaxBlurSize is carried as uint, paired with uiParam in the override path.
				bool depthOfField_MaxBlurSize_override = false; uint depthOfField_MaxBlurSize_value = 0;//UnityEngine.Rendering.PostProcessing.DepthOfFieldModeMaxBlurSize
				// No return value is checked here. SetDepthOfFieldParameter runs whenever the
				// profile has depth of field settings, so any local the helper leaves untouched
				// reaches the action as the default declared above.
				GetDepthOfFieldParameter(postVolume,
					ref depthOfField_enable,
					ref depthOfField_FocusDistance_override, ref depthOfField_FocusDistance_value,
					ref depthOfField_Aperture_override, ref depthOfField_Aperture_value,
					ref depthOfField_FocalLength_override, ref depthOfField_FocalLength_value,
					ref depthOfField_MaxBlurSize_override, ref depthOfField_MaxBlurSize_value);
				action.SetDepthOfFieldParameter(
					depthOfField_enable,
					depthOfField_FocusDistance_override, depthOfField_FocusDistance_value,
					depthOfField_Aperture_override, depthOfField_Aperture_value,
					depthOfField_FocalLength_override, depthOfField_FocalLength_value,
					depthOfField_MaxBlurSize_override, depthOfField_MaxBlurSize_value);
			}

			if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.Grain>())
			{
				bool grain_enable = false;
				bool grain_Colored_override = false; bool grain_Colored_value = false;//bool
				bool grain_Intensity_override = false; float grain_Intensity_value = 0;//float
				bool grain_Size_override = false; float grain_Size_value = 0;//float
				bool grain_LuminanceContribution_override = false; float grain_LuminanceContribution_value = 0;//float
				// As with depth of field, grain is copied without checking anything returned by
				// the helper, so the setter follows directly.
				GetGrainParameter(postVolume,
					ref grain_enable,
					ref grain_Colored_override, ref grain_Colored_value,
					ref grain_Intensity_override, ref grain_Intensity_value,
					ref grain_Size_override, ref grain_Size_value,
					ref grain_LuminanceContribution_override, ref grain_LuminanceContribution_value);
				action.SetGrainParameter(
					grain_enable,
					grain_Colored_override, grain_Colored_value,
					grain_Intensity_override, grain_Intensity_value,
					grain_Size_override, grain_Size_value,
					grain_LuminanceContribution_override, grain_LuminanceContribution_value);
			}

			if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.LensDistortion>())
			{
				bool lensDistortion_enable = false;
				bool lensDistortion_Intensity_override = false; float lensDistortion_Intensity_value = 0;//float
				bool lensDistortion_X_Multiplier_override = false; float lensDistortion_X_Multiplier_value = 0;//float
				bool lensDistortion_Y_Multiplier_override = false; float lensDistortion_Y_Multiplier_value = 0;//float
				bool lensDistortion_Center_X_override = false; float lensDistortion_Center_X_value = 0;//float
				bool lensDistortion_Center_Y_override = false; float lensDistortion_Center_Y_value = 0;//float
				bool lensDistortion_Scale_override = false; float lensDistortion_Scale_value = 0;//float

				// Lens distortion is also copied unconditionally once the profile has its
				// settings. The center travels as two separate floats, as it does in the override
				// path.
				GetLensDistortionParameter(postVolume,
					ref lensDistortion_enable,
					ref lensDistortion_Intensity_override, ref lensDistortion_Intensity_value,
					ref lensDistortion_X_Multiplier_override, ref lensDistortion_X_Multiplier_value,
					ref lensDistortion_Y_Multiplier_override, ref lensDistortion_Y_Multiplier_value,
					ref lensDistortion_Center_X_override, ref lensDistortion_Center_X_value,
					ref lensDistortion_Center_Y_override, ref lensDistortion_Center_Y_value,
					ref lensDistortion_Scale_override, ref lensDistortion_Scale_value);
				action.SetLensDistortionParameter(
					lensDistortion_enable,
					lensDistortion_Intensity_override, lensDistortion_Intensity_value,
					lensDistortion_X_Multiplier_override, lensDistortion_X_Multiplier_value,
					lensDistortion_Y_Multiplier_override, lensDistortion_Y_Multiplier_value,
					lensDistortion_Center_X_override, lensDistortion_Center_X_value,
					lensDistortion_Center_Y_override, lensDistortion_Center_Y_value,
					lensDistortion_Scale_override, lensDistortion_Scale_value);
			}

			if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.MotionBlur>())
			{
				bool motionblur_enable = false;
				bool motionblur_ShutterAngle_override = false; float motionblur_ShutterAngle_value = 0;//float
				// The sample count is the one int in the copy step, paired with iParam in the
				// override path.
				bool motionblur_SampleCount_override = false; int motionblur_SampleCount_value = 0;//int
				// The setter below follows without any check of this call's outcome.
				GetMotionBlurParameter(postVolume,
					ref motionblur_enable,
					ref motionblur_ShutterAngle_override, ref motionblur_ShutterAngle_value,
					ref motionblur_SampleCount_override, ref motionblur_SampleCount_value);
				action.SetMotionBlurParameter(
					motionblur_enable,
					motionblur_ShutterAngle_override, motionblur_ShutterAngle_value,
					motionblur_SampleCount_override, motionblur_SampleCount_value);
			}

			if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.ScreenSpaceReflections>())
			{
				bool screenSpaceReflections_enable = false;
				// The preset is held as uint like the other enum-backed values. The three
				// distances here are floats, as in the override path.
				bool screenSpaceReflections_Preset_override = false; uint screenSpaceReflections_Preset_value = 0;//UnityEngine.Rendering.PostProcessing.ScreenSpaceReflectionPreset
				bool screenSpaceReflections_MaximumMarchDistance_override = false; float screenSpaceReflections_MaximumMarchDistance_value = 0;//float
				bool screenSpaceReflections_DistanceFade_override = false; float screenSpaceReflections_DistanceFade_value = 0;//float
				bool screenSpaceReflections_Vignette_override = false; float screenSpaceReflections_Vignette_value = 0;//float
				// The helper and setter names mention only the preset, but they carry enable and
				// all four settings listed above.
				GetScreenSpaceReflectionPresetParameter(postVolume,
					ref screenSpaceReflections_enable,
					ref screenSpaceReflections_Preset_override, ref screenSpaceReflections_Preset_value,
					ref screenSpaceReflections_MaximumMarchDistance_override, ref screenSpaceReflections_MaximumMarchDistance_value,
					ref screenSpaceReflections_DistanceFade_override, ref screenSpaceReflections_DistanceFade_value,
					ref screenSpaceReflections_Vignette_override, ref screenSpaceReflections_Vignette_value);
				// Runs unconditionally once the profile has screen space reflection settings, like
				// the other effects after chromatic aberration.
				action.SetScreenSpaceReflectionPresetParameter(
					screenSpaceReflections_enable,
					screenSpaceReflections_Preset_override, screenSpaceReflections_Preset_value,
					screenSpaceReflections_MaximumMarchDistance_override, screenSpaceReflections_MaximumMarchDistance_value,
					screenSpaceReflections_DistanceFade_override, screenSpaceReflections_DistanceFade_value,
					screenSpaceReflections_Vignette_override, screenSpaceReflections_Vignette_value);
			}

			if (postVolume.profile.HasSettings<UnityEngine.Rendering.PostProcessing.Vignette>())
			{
				bool vignette_enable = false;
				bool vignette_Mode_override = false; uint vignette_Mode_value = 0;//UnityEngine.Rendering.PostProcessing.VignetteMode
				bool vignette_color_override = false; Color vignette_color_value = Color.black;//Color
				// The center defaults to (0.5, 0.5) rather than zero. Because the setter below is
				// not guarded, this default reaches the action whenever the helper does not write
				// the local.
				bool vignette_Center_override = false; Vector2 vignette_Center_value = Vector2.one * 0.5f;//Vector2
				bool vignette_Intensity_override = false; float vignette_Intensity_value = 0;//float
				bool vignette_Smoothness_override = false; float vignette_Smoothness_value = 0;//float
				bool vignette_Roundness_override = false; float vignette_Roundness_value = 0;//float
				bool vignette_Rounded_override = false; bool vignette_Rounded_value = false;//bool
				// Vignette holds the widest mix of types in the copy step: uint mode, Color,
				// Vector2 center, three floats and a bool.
				GetVignetteParameter(postVolume, ref vignette_enable,
					ref vignette_Mode_override, ref vignette_Mode_value,
					ref vignette_color_override, ref vignette_color_value,
					ref vignette_Center_override, ref vignette_Center_value,
					ref vignette_Intensity_override, ref vignette_Intensity_value,
					ref vignette_Smoothness_override, ref vignette_Smoothness_value,
					ref vignette_Roundness_override, ref vignette_Roundness_value,
					ref vignette_Rounded_override, ref vignette_Rounded_value
					);

				// This is the last step of the copy. After it returns, OverridePostProcessAction
				// writes its one chosen parameter over these values and runs the trigger.
				action.SetVignetteParameter(
					vignette_enable,
					vignette_Mode_override, vignette_Mode_value,
					vignette_color_override, vignette_color_value,
					vignette_Center_override, vignette_Center_value,
					vignette_Intensity_override, vignette_Intensity_value,
					vignette_Smoothness_override, vignette_Smoothness_value,
					vignette_Roundness_override, vignette_Roundness_value,
					vignette_Rounded_override, vignette_Rounded_value
					);
			}
		}

		#endregion
	}
}
