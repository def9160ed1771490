/*
 * Stores a post-processing change as serialized public fields: a mask choosing effects, a weight,
 * a priority, and for each of ten effects an enable switch plus pairs of an override flag and a
 * value. Each effect has a Get method that copies all of its fields into ref arguments and a Set
 * method that overwrites them all from arguments in the same order, so the two mirror each other.
 * The class applies nothing itself and reads neither the mask nor any override flag; every value
 * is kept and copied whether or not it is overridden. Value fields have no initializer, so they
 * start at their type's default.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Changes the post-process volume of the receivers: the effects named in
    /// postProcessTarget (bits, in the order of IW_GimmickActionConstant.PostProcessTarget), each
    /// effect's switch (_enable) and every value whose _override flag is set. Get*Parameter hand
    /// out an effect's switch and its (override, value) pairs in the order of its _Param names.
    /// </summary>
    public class IW_GimmickAction_PostProcess : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        [System.Flags]
        public enum PostProcessTargetFlag
        {
            /// <summary>
            /// NONE is zero and is the mask field's default, so a component that is never edited
            /// selects no effect. [Flags] lets members be joined with | and makes ToString print a
            /// joined mask as a comma-separated list of names.
            /// </summary>
            NONE = 0,
            /// <summary>
            /// Each member borrows its number from the shared constant of the same effect, so this
            /// mask and any other code using those constants agree on the bit; changing a constant
            /// moves the bit here as well.
            /// </summary>
            AMBIENT_OCCULUSION = IW_GimmickActionConstant.PostProcessTarget.AmbientOcclusion,
            AUTO_EXPOSURE = IW_GimmickActionConstant.PostProcessTarget.AutoExposure,
            BLOOM = IW_GimmickActionConstant.PostProcessTarget.Bloom,
            CHROMATIC_ABERRATION = IW_GimmickActionConstant.PostProcessTarget.ChromaticAberration,
            DEPTH_OF_FIELD = IW_GimmickActionConstant.PostProcessTarget.DepthOfField,
            GRAIN = IW_GimmickActionConstant.PostProcessTarget.Grain,
            LENS_DISTORTION = IW_GimmickActionConstant.PostProcessTarget.LensDistortion,
            MOTION_BLUR = IW_GimmickActionConstant.PostProcessTarget.MotionBlur,
            SSR = IW_GimmickActionConstant.PostProcessTarget.ScreenSpaceReflections,
            VIGNETTE = IW_GimmickActionConstant.PostProcessTarget.Vignette,
        }

        /// <summary>
        /// Combine members with |; for example, BLOOM | VIGNETTE selects both effects when the
        /// constants are distinct bits. Nothing in this class reads the mask, and the enable and
        /// override fields of effects that are not selected keep their stored values.
        /// </summary>
        public PostProcessTargetFlag postProcessTarget = PostProcessTargetFlag.NONE;
        /// <summary>
        /// weight and priority have no Get or Set method in this class, so callers read and write
        /// these public fields directly; neither is clamped here.
        /// </summary>
        public float weight = 1f;
        public float priority = 0f;

        //--------------------------------------------------------------
        public enum AmbientOcclusion_Param
        {
            /// <summary>
            /// Indices start at ENABLE = 0. For an index k of 1 or more, the pair sits at arguments
            /// 2k (override) and 2k+1 (value), counting from 1, in GetAmbientOcculusion and
            /// SetAmbientOcculusion. For example, COLOR = 4 puts Color_override at argument 8 and
            /// Color_value at argument 9.
            /// </summary>
            ENABLE,
            MODE,
            INTENSITY,
            THICKNESS_MODIFIER,
            COLOR,
            AMBIENTONLY,
        }

        /// <summary>
        /// The enable switch is independent of the pairs below: setting it to false does not clear
        /// any override flag or value, and both methods copy all eleven fields whatever the switch
        /// says.
        /// </summary>
        public bool ambientOcculusion_enable = false;
        public bool ambientOcculusion_Mode_override = false;
        /// <summary>
        /// Mode is held as a raw uint rather than an enum, so any number is stored and copied
        /// without a range check.
        /// </summary>
        public uint ambientOcculusion_Mode_value;
        public bool ambientOcculusion_intensity_override = false;
        public float ambientOcculusion_intensity_value;
        public bool ambientOcculusion_thicknessModifier_override = false;
        public float ambientOcculusion_thicknessModifier_value;
        public bool ambientOcculusion_Color_override = false;
        /// <summary>
        /// With no initializer, this Color starts as default(Color), with all four channels at 0,
        /// which is black with zero alpha, until the Inspector or SetAmbientOcculusion writes it.
        /// </summary>
        public Color ambientOcculusion_Color_value;
        public bool ambientOcculusion_AmbientOnly_override = false;
        public bool ambientOcculusion_AmbientOnly_value;

        //--------------------------------------------------------------
        public void GetAmbientOcculusion(ref bool enable, ref bool Mode_override, ref uint Mode_value, ref bool intensity_override, ref float intensity_value, ref bool thicknessModifier_override, ref float thicknessModifier_value, ref bool Color_override, ref Color Color_value, ref bool AmbientOnly_override, ref bool AmbientOnly_value)
        {
            // The parameters are ref, not out, so C# requires every argument to be assigned before
            // the call. Each one is then overwritten, so its earlier value never matters.
            enable = ambientOcculusion_enable;
            Mode_override = ambientOcculusion_Mode_override;
            Mode_value = ambientOcculusion_Mode_value;
            intensity_override = ambientOcculusion_intensity_override;
            intensity_value = ambientOcculusion_intensity_value;
            thicknessModifier_override = ambientOcculusion_thicknessModifier_override;
            thicknessModifier_value = ambientOcculusion_thicknessModifier_value;
            Color_override = ambientOcculusion_Color_override;
            Color_value = ambientOcculusion_Color_value;
            AmbientOnly_override = ambientOcculusion_AmbientOnly_override;
            AmbientOnly_value = ambientOcculusion_AmbientOnly_value;
        }

        //--------------------------------------------------------------
        public void SetAmbientOcculusion(bool enable, bool Mode_override, uint Mode_value, bool intensity_override, float intensity_value, bool thicknessModifier_override, float thicknessModifier_value, bool Color_override, Color Color_value, bool AmbientOnly_override, bool AmbientOnly_value)
        {
            // Overwrites all eleven fields in one call and offers no partial update. To change a
            // single value, first read the rest with GetAmbientOcculusion and pass them back
            // unchanged; otherwise they are replaced.
            ambientOcculusion_enable = enable;
            ambientOcculusion_Mode_override = Mode_override;
            ambientOcculusion_Mode_value = Mode_value;
            ambientOcculusion_intensity_override = intensity_override;
            ambientOcculusion_intensity_value = intensity_value;
            ambientOcculusion_thicknessModifier_override = thicknessModifier_override;
            ambientOcculusion_thicknessModifier_value = thicknessModifier_value;
            ambientOcculusion_Color_override = Color_override;
            ambientOcculusion_Color_value = Color_value;
            ambientOcculusion_AmbientOnly_override = AmbientOnly_override;
            ambientOcculusion_AmbientOnly_value = AmbientOnly_value;
        }

        //--------------------------------------------------------------
        public enum AutoExposure_Param
        {
            /// <summary>
            /// Follows the same layout rule as the other _Param enums: MINIMUM = 2 maps to
            /// Minimum_override at argument 4 and Minimum_value at argument 5 of GetAutoExposure
            /// and SetAutoExposureParameter.
            /// </summary>
            ENABLE,
            FILTERING,
            MINIMUM,
            MAXIMUM,
            EXPOSURECOMPENSATION,
            TYPE,
            SPEEDUP,
            SPEEDDOWN,
        }

        /// <summary>
        /// Fifteen fields, the switch plus seven pairs, which match the fifteen arguments of
        /// GetAutoExposure and SetAutoExposureParameter one for one.
        /// </summary>
        public bool autoExposure_enable = false;
        public bool autoExposure_filtering_override = false;
        /// <summary>
        /// filtering is the only Vector2 among the auto exposure values. Its two components share
        /// one override flag, so they are always overridden together.
        /// </summary>
        public Vector2 autoExposure_filtering_value;
        public bool autoExposure_Minimum_override = false;
        public float autoExposure_Minimum_value;
        public bool autoExposure_Maximum_override = false;
        /// <summary>
        /// Minimum and Maximum are stored exactly as given; nothing here checks that the minimum
        /// lies below the maximum.
        /// </summary>
        public float autoExposure_Maximum_value;
        public bool autoExposure_ExposureCompensation_override = false;
        public float autoExposure_ExposureCompensation_value;
        public bool autoExposure_Type_override = false;
        /// <summary>
        /// Type, like the Mode fields of other effects, is a bare uint that is copied without any
        /// range check.
        /// </summary>
        public uint autoExposure_Type_value;
        public bool autoExposure_SpeedUp_override = false;
        public float autoExposure_SpeedUp_value;
        public bool autoExposure_SpeedDown_override = false;
        public float autoExposure_SpeedDown_value;

        //--------------------------------------------------------------
        public void GetAutoExposure(ref bool enable, ref bool filtering_override, ref Vector2 filtering_value, ref bool Minimum_override, ref float Minimum_value, ref bool Maximum_override, ref float Maximum_value, ref bool ExposureCompensation_override, ref float ExposureCompensation_value, ref bool Type_override, ref uint Type_value, ref bool SpeedUp_override, ref float SpeedUp_value, ref bool SpeedDown_override, ref float SpeedDown_value)
        {
            // Copies the fifteen fields out in declaration order. Note the naming: the getter is
            // GetAutoExposure, while the setter carries a Parameter suffix.
            enable = autoExposure_enable;
            filtering_override = autoExposure_filtering_override;
            filtering_value = autoExposure_filtering_value;
            Minimum_override = autoExposure_Minimum_override;
            Minimum_value = autoExposure_Minimum_value;
            Maximum_override = autoExposure_Maximum_override;
            Maximum_value = autoExposure_Maximum_value;
            ExposureCompensation_override = autoExposure_ExposureCompensation_override;
            ExposureCompensation_value = autoExposure_ExposureCompensation_value;
            Type_override = autoExposure_Type_override;
            Type_value = autoExposure_Type_value;
            SpeedUp_override = autoExposure_SpeedUp_override;
            SpeedUp_value = autoExposure_SpeedUp_value;
            SpeedDown_override = autoExposure_SpeedDown_override;
            SpeedDown_value = autoExposure_SpeedDown_value;
        }

        //--------------------------------------------------------------
        public void SetAutoExposureParameter(bool enable, bool filtering_override, Vector2 filtering_value, bool Minimum_override, float Minimum_value, bool Maximum_override, float Maximum_value, bool ExposureCompensation_override, float ExposureCompensation_value, bool Type_override, uint Type_value, bool SpeedUp_override, float SpeedUp_value, bool SpeedDown_override, float SpeedDown_value)
        {
            // Pairs with GetAutoExposure despite the different name; this class has neither a
            // GetAutoExposureParameter nor a SetAutoExposure. All fifteen fields are replaced,
            // just as the other setters replace theirs.
            autoExposure_enable = enable;
            autoExposure_filtering_override = filtering_override;
            autoExposure_filtering_value = filtering_value;
            autoExposure_Minimum_override = Minimum_override;
            autoExposure_Minimum_value = Minimum_value;
            autoExposure_Maximum_override = Maximum_override;
            autoExposure_Maximum_value = Maximum_value;
            autoExposure_ExposureCompensation_override = ExposureCompensation_override;
            autoExposure_ExposureCompensation_value = ExposureCompensation_value;
            autoExposure_Type_override = Type_override;
            autoExposure_Type_value = Type_value;
            autoExposure_SpeedUp_override = SpeedUp_override;
            autoExposure_SpeedUp_value = SpeedUp_value;
            autoExposure_SpeedDown_override = SpeedDown_override;
            autoExposure_SpeedDown_value = SpeedDown_value;
        }

        //--------------------------------------------------------------
        public enum Bloom_Param
        {
            /// <summary>
            /// Bloom has the most parameters, eight, so its Get and Set take 17 arguments each.
            /// COLOR = 7 lands at argument 14 for color_override and argument 15 for color_value.
            /// </summary>
            ENABLE,
            INTENSITY,
            THRESHOLD,
            SOFTKNEE,
            CLAMP,
            DIFFUSION,
            ANAMORPHICRATIO,
            COLOR,
            FASTMODE,
        }

        /// <summary>
        /// All bloom values except color and fastMode are floats, and each is kept as given with no
        /// range limit in this class.
        /// </summary>
        public bool bloom_enable = false;
        public bool bloom_intensity_override = false;
        public float bloom_intensity_value;
        public bool bloom_threshold_override = false;
        public float bloom_threshold_value;
        public bool bloom_softKnee_override = false;
        public float bloom_softKnee_value;
        public bool bloom_clamp_override = false;
        public float bloom_clamp_value;
        public bool bloom_diffusion_override = false;
        public float bloom_diffusion_value;
        public bool bloom_anamorphicRatio_override = false;
        public float bloom_anamorphicRatio_value;
        public bool bloom_color_override = false;
        public Color bloom_color_value;
        /// <summary>
        /// fastMode pairs a bool flag with a bool value. fastMode_override says whether the setting
        /// is included in the change, and fastMode_value is the setting itself, so the two bools
        /// must not be swapped.
        /// </summary>
        public bool bloom_fastMode_override = false;
        public bool bloom_fastMode_value;

        //--------------------------------------------------------------
        public void GetBloomParameter(ref bool enable, ref bool intensity_override, ref float intensity_value, ref bool threshold_override, ref float threshold_value, ref bool softKnee_override, ref float softKnee_value, ref bool clamp_override, ref float clamp_value, ref bool diffusion_override, ref float diffusion_value, ref bool anamorphicRatio_override, ref float anamorphicRatio_value, ref bool color_override, ref Color color_value, ref bool fastMode_override, ref bool fastMode_value)
        {
            // A caller who wants one bloom value must still supply all seventeen variables,
            // because there is no per-parameter getter; reading the public field directly is the
            // shorter path.
            enable = bloom_enable;
            intensity_override = bloom_intensity_override;
            intensity_value = bloom_intensity_value;
            threshold_override = bloom_threshold_override;
            threshold_value = bloom_threshold_value;
            softKnee_override = bloom_softKnee_override;
            softKnee_value = bloom_softKnee_value;
            clamp_override = bloom_clamp_override;
            clamp_value = bloom_clamp_value;
            diffusion_override = bloom_diffusion_override;
            diffusion_value = bloom_diffusion_value;
            anamorphicRatio_override = bloom_anamorphicRatio_override;
            anamorphicRatio_value = bloom_anamorphicRatio_value;
            color_override = bloom_color_override;
            color_value = bloom_color_value;
            fastMode_override = bloom_fastMode_override;
            fastMode_value = bloom_fastMode_value;
        }

        //--------------------------------------------------------------
        public void SetBloomParameter(bool enable, bool intensity_override, float intensity_value, bool threshold_override, float threshold_value, bool softKnee_override, float softKnee_value, bool clamp_override, float clamp_value, bool diffusion_override, float diffusion_value, bool anamorphicRatio_override, float anamorphicRatio_value, bool color_override, Color color_value, bool fastMode_override, bool fastMode_value)
        {
            // Replaces all seventeen bloom fields. Passing false for an override still stores the
            // given value, so that value is already in place if the flag is later switched back to
            // true.
            bloom_enable = enable;
            bloom_intensity_override = intensity_override;
            bloom_intensity_value = intensity_value;
            bloom_threshold_override = threshold_override;
            bloom_threshold_value = threshold_value;
            bloom_softKnee_override = softKnee_override;
            bloom_softKnee_value = softKnee_value;
            bloom_clamp_override = clamp_override;
            bloom_clamp_value = clamp_value;
            bloom_diffusion_override = diffusion_override;
            bloom_diffusion_value = diffusion_value;
            bloom_anamorphicRatio_override = anamorphicRatio_override;
            bloom_anamorphicRatio_value = anamorphicRatio_value;
            bloom_color_override = color_override;
            bloom_color_value = color_value;
            bloom_fastMode_override = fastMode_override;
            bloom_fastMode_value = fastMode_value;
        }

        //--------------------------------------------------------------
        public enum ChromaticAberration_Param
        {
            /// <summary>
            /// Two parameters, the same count as motion blur: INTENSITY = 1 maps to arguments 2 and
            /// 3, and FASTMODE = 2 maps to arguments 4 and 5 of the chromatic aberration Get and
            /// Set.
            /// </summary>
            ENABLE,
            INTENSITY,
            FASTMODE,
        }

        public bool chromaticAberration_enable = false;
        public bool chromaticAberration_intensity_override = false;
        public float chromaticAberration_intensity_value;
        public bool chromaticAberration_fastMode_override = false;
        /// <summary>
        /// As in bloom, both fastMode fields are bools, so the argument order alone tells the flag
        /// from the value.
        /// </summary>
        public bool chromaticAberration_fastMode_value;

        //--------------------------------------------------------------
        public void GetChromaticAberrationParameter(ref bool enable, ref bool intensity_override, ref float intensity_value, ref bool fastMode_override, ref bool fastMode_value)
        {
            // Copies the switch and both pairs, five fields in all, into the caller's variables.
            enable = chromaticAberration_enable;
            intensity_override = chromaticAberration_intensity_override;
            intensity_value = chromaticAberration_intensity_value;
            fastMode_override = chromaticAberration_fastMode_override;
            fastMode_value = chromaticAberration_fastMode_value;
        }

        //--------------------------------------------------------------
        public void SetChromaticAberrationParameter(bool enable, bool intensity_override, float intensity_value, bool fastMode_override, bool fastMode_value)
        {
            // Like every setter here, it writes fields in the order its getter reads them, so
            // calling Get and then Set with the same variables leaves the component unchanged.
            chromaticAberration_enable = enable;
            chromaticAberration_intensity_override = intensity_override;
            chromaticAberration_intensity_value = intensity_value;
            chromaticAberration_fastMode_override = fastMode_override;
            chromaticAberration_fastMode_value = fastMode_value;
        }

        //--------------------------------------------------------------
        public enum DepthOfField_Param
        {
            /// <summary>
            /// FOCUSDISTANCE = 1, APERTURE = 2, FOCALLENGTH = 3 and MAXBLURSIZE = 4, so MAXBLURSIZE
            /// maps to arguments 8 and 9 of GetDepthOfFieldParameter and SetDepthOfFieldParameter.
            /// </summary>
            ENABLE,
            FOCUSDISTANCE,
            APERTURE,
            FOCALLENGTH,
            MAXBLURSIZE,
        }

        public bool depthOfField_enable = false;
        public bool depthOfField_FocusDistance_override = false;
        public float depthOfField_FocusDistance_value;
        public bool depthOfField_Aperture_override = false;
        public float depthOfField_Aperture_value;
        public bool depthOfField_FocalLength_override = false;
        public float depthOfField_FocalLength_value;
        public bool depthOfField_MaxBlurSize_override = false;
        /// <summary>
        /// MaxBlurSize is stored as a uint, unlike the three float values above, and is copied
        /// without any range check.
        /// </summary>
        public uint depthOfField_MaxBlurSize_value;

        //--------------------------------------------------------------
        public void GetDepthOfFieldParameter(ref bool enable, ref bool FocusDistance_override, ref float FocusDistance_value, ref bool Aperture_override, ref float Aperture_value, ref bool FocalLength_override, ref float FocalLength_value, ref bool MaxBlurSize_override, ref uint MaxBlurSize_value)
        {
            // Copies nine fields: the switch and four pairs.
            enable = depthOfField_enable;
            FocusDistance_override = depthOfField_FocusDistance_override;
            FocusDistance_value = depthOfField_FocusDistance_value;
            Aperture_override = depthOfField_Aperture_override;
            Aperture_value = depthOfField_Aperture_value;
            FocalLength_override = depthOfField_FocalLength_override;
            FocalLength_value = depthOfField_FocalLength_value;
            MaxBlurSize_override = depthOfField_MaxBlurSize_override;
            MaxBlurSize_value = depthOfField_MaxBlurSize_value;
        }

        //--------------------------------------------------------------
        public void SetDepthOfFieldParameter(bool enable, bool FocusDistance_override, float FocusDistance_value, bool Aperture_override, float Aperture_value, bool FocalLength_override, float FocalLength_value, bool MaxBlurSize_override, uint MaxBlurSize_value)
        {
            // Overwrites all nine depth-of-field fields, including override flags the caller may
            // not mean to change.
            depthOfField_enable = enable;
            depthOfField_FocusDistance_override = FocusDistance_override;
            depthOfField_FocusDistance_value = FocusDistance_value;
            depthOfField_Aperture_override = Aperture_override;
            depthOfField_Aperture_value = Aperture_value;
            depthOfField_FocalLength_override = FocalLength_override;
            depthOfField_FocalLength_value = FocalLength_value;
            depthOfField_MaxBlurSize_override = MaxBlurSize_override;
            depthOfField_MaxBlurSize_value = MaxBlurSize_value;
        }

        //--------------------------------------------------------------
        public enum Grain_Param
        {
            /// <summary>
            /// Grain's first parameter, COLORED = 1, is a bool, so arguments 2 and 3 of the grain
            /// Get and Set are both bools: the override flag first, then the value.
            /// </summary>
            ENABLE,
            COLORED,
            INTENSITY,
            SIZE,
            LUMINANCECONTRIBUTION,
        }

        /// <summary>
        /// Nine fields: the switch and four pairs, with Colored the only bool value among them.
        /// </summary>
        public bool grain_enable = false;
        public bool grain_Colored_override = false;
        public bool grain_Colored_value;
        public bool grain_Intensity_override = false;
        public float grain_Intensity_value;
        public bool grain_Size_override = false;
        public float grain_Size_value;
        public bool grain_LuminanceContribution_override = false;
        public float grain_LuminanceContribution_value;

        //--------------------------------------------------------------
        public void GetGrainParameter(ref bool enable, ref bool Colored_override, ref bool Colored_value, ref bool Intensity_override, ref float Intensity_value, ref bool Size_override, ref float Size_value, ref bool LuminanceContribution_override, ref float LuminanceContribution_value)
        {
            // Fills all nine ref arguments, one per field, in declaration order.
            enable = grain_enable;
            Colored_override = grain_Colored_override;
            Colored_value = grain_Colored_value;
            Intensity_override = grain_Intensity_override;
            Intensity_value = grain_Intensity_value;
            Size_override = grain_Size_override;
            Size_value = grain_Size_value;
            LuminanceContribution_override = grain_LuminanceContribution_override;
            LuminanceContribution_value = grain_LuminanceContribution_value;
        }

        //--------------------------------------------------------------
        public void SetGrainParameter(bool enable, bool Colored_override, bool Colored_value, bool Intensity_override, float Intensity_value, bool Size_override, float Size_value, bool LuminanceContribution_override, float LuminanceContribution_value)
        {
            // Replaces every grain field at once; there is no way to set only Intensity through
            // this method.
            grain_enable = enable;
            grain_Colored_override = Colored_override;
            grain_Colored_value = Colored_value;
            grain_Intensity_override = Intensity_override;
            grain_Intensity_value = Intensity_value;
            grain_Size_override = Size_override;
            grain_Size_value = Size_value;
            grain_LuminanceContribution_override = LuminanceContribution_override;
            grain_LuminanceContribution_value = LuminanceContribution_value;
        }

        //--------------------------------------------------------------
        public enum LensDistortion_Param
        {
            /// <summary>
            /// Center is split into CENTER_X = 4 and CENTER_Y = 5, each with its own override, so
            /// one axis can be overridden without the other. They sit at arguments 8–9 and 10–11 of
            /// the lens distortion Get and Set.
            /// </summary>
            ENABLE,
            INTENSITY,
            X_MULTIPLIER,
            Y_MULTIPLIER,
            CENTER_X,
            CENTER_Y,
            SCALE,
        }

        /// <summary>
        /// All six lens distortion values are floats, including the two center coordinates that the
        /// vignette effect keeps together as one Vector2.
        /// </summary>
        public bool lensDistortion_enable = false;
        public bool lensDistortion_Intensity_override = false;
        public float lensDistortion_Intensity_value;
        public bool lensDistortion_X_Multiplier_override = false;
        public float lensDistortion_X_Multiplier_value;
        public bool lensDistortion_Y_Multiplier_override = false;
        public float lensDistortion_Y_Multiplier_value;
        public bool lensDistortion_Center_X_override = false;
        public float lensDistortion_Center_X_value;
        public bool lensDistortion_Center_Y_override = false;
        public float lensDistortion_Center_Y_value;
        public bool lensDistortion_Scale_override = false;
        public float lensDistortion_Scale_value;

        //--------------------------------------------------------------
        public void GetLensDistortionParameter(ref bool enable, ref bool Intensity_override, ref float Intensity_value, ref bool X_Multiplier_override, ref float X_Multiplier_value, ref bool Y_Multiplier_override, ref float Y_Multiplier_value, ref bool Center_X_override, ref float Center_X_value, ref bool Center_Y_override, ref float Center_Y_value, ref bool Scale_override, ref float Scale_value)
        {
            // Copies thirteen fields: the switch and six pairs.
            enable = lensDistortion_enable;
            Intensity_override = lensDistortion_Intensity_override;
            Intensity_value = lensDistortion_Intensity_value;
            X_Multiplier_override = lensDistortion_X_Multiplier_override;
            X_Multiplier_value = lensDistortion_X_Multiplier_value;
            Y_Multiplier_override = lensDistortion_Y_Multiplier_override;
            Y_Multiplier_value = lensDistortion_Y_Multiplier_value;
            Center_X_override = lensDistortion_Center_X_override;
            Center_X_value = lensDistortion_Center_X_value;
            Center_Y_override = lensDistortion_Center_Y_override;
            Center_Y_value = lensDistortion_Center_Y_value;
            Scale_override = lensDistortion_Scale_override;
            Scale_value = lensDistortion_Scale_value;
        }

        //--------------------------------------------------------------
        public void SetLensDistortionParameter(bool enable, bool Intensity_override, float Intensity_value, bool X_Multiplier_override, float X_Multiplier_value, bool Y_Multiplier_override, float Y_Multiplier_value, bool Center_X_override, float Center_X_value, bool Center_Y_override, float Center_Y_value, bool Scale_override, float Scale_value)
        {
            // Overwrites all thirteen lens distortion fields; Scale is the last pair, at arguments
            // 12 and 13.
            lensDistortion_enable = enable;
            lensDistortion_Intensity_override = Intensity_override;
            lensDistortion_Intensity_value = Intensity_value;
            lensDistortion_X_Multiplier_override = X_Multiplier_override;
            lensDistortion_X_Multiplier_value = X_Multiplier_value;
            lensDistortion_Y_Multiplier_override = Y_Multiplier_override;
            lensDistortion_Y_Multiplier_value = Y_Multiplier_value;
            lensDistortion_Center_X_override = Center_X_override;
            lensDistortion_Center_X_value = Center_X_value;
            lensDistortion_Center_Y_override = Center_Y_override;
            lensDistortion_Center_Y_value = Center_Y_value;
            lensDistortion_Scale_override = Scale_override;
            lensDistortion_Scale_value = Scale_value;
        }

        //--------------------------------------------------------------
        public enum Motionblur_Param
        {
            /// <summary>
            /// The enum is spelled Motionblur_Param and the fields start with motionblur_, while
            /// the flag member is MOTION_BLUR and the methods use MotionBlur, so a rename has to
            /// cover every spelling. SAMPLECOUNT = 2 maps to arguments 4 and 5.
            /// </summary>
            ENABLE,
            SHUTTERANGLE,
            SAMPLECOUNT,
        }

        public bool motionblur_enable = false;
        public bool motionblur_ShutterAngle_override = false;
        public float motionblur_ShutterAngle_value;
        public bool motionblur_SampleCount_override = false;
        /// <summary>
        /// SampleCount is the only int value field in the class; zero or negative counts are stored
        /// as given.
        /// </summary>
        public int motionblur_SampleCount_value;

        //--------------------------------------------------------------
        public void GetMotionBlurParameter(ref bool enable, ref bool ShutterAngle_override, ref float ShutterAngle_value, ref bool SampleCount_override, ref int SampleCount_value)
        {
            // Copies the five motion blur fields.
            enable = motionblur_enable;
            ShutterAngle_override = motionblur_ShutterAngle_override;
            ShutterAngle_value = motionblur_ShutterAngle_value;
            SampleCount_override = motionblur_SampleCount_override;
            SampleCount_value = motionblur_SampleCount_value;
        }

        //--------------------------------------------------------------
        public void SetMotionBlurParameter(bool enable, bool ShutterAngle_override, float ShutterAngle_value, bool SampleCount_override, int SampleCount_value)
        {
            // Replaces the five motion blur fields together.
            motionblur_enable = enable;
            motionblur_ShutterAngle_override = ShutterAngle_override;
            motionblur_ShutterAngle_value = ShutterAngle_value;
            motionblur_SampleCount_override = SampleCount_override;
            motionblur_SampleCount_value = SampleCount_value;
        }

        //--------------------------------------------------------------
        public enum ScreenSpaceReflections_Param
        {
            /// <summary>
            /// VIGNETTE = 4 here is a screen-space reflection parameter, not the vignette effect.
            /// It maps to Vignette_override and Vignette_value at arguments 8 and 9 of the
            /// screen-space reflection Get and Set, which touch only screenSpaceReflections_
            /// fields.
            /// </summary>
            ENABLE,
            PRESET,
            MAXIMUM_MARCH_DISTANCE,
            DISTANCE_FADE,
            VIGNETTE,
        }

        public bool screenSpaceReflections_enable = false;
        public bool screenSpaceReflections_Preset_override = false;
        /// <summary>
        /// Preset is a raw uint, held and copied without a range check.
        /// </summary>
        public uint screenSpaceReflections_Preset_value;
        public bool screenSpaceReflections_MaximumMarchDistance_override = false;
        public float screenSpaceReflections_MaximumMarchDistance_value;
        public bool screenSpaceReflections_DistanceFade_override = false;
        public float screenSpaceReflections_DistanceFade_value;
        public bool screenSpaceReflections_Vignette_override = false;
        public float screenSpaceReflections_Vignette_value;

        //--------------------------------------------------------------
        public void GetScreenSpaceReflectionPresetParameter(ref bool enable, ref bool Preset_override, ref uint Preset_value, ref bool MaximumMarchDistance_override, ref float MaximumMarchDistance_value, ref bool DistanceFade_override, ref float DistanceFade_value, ref bool Vignette_override, ref float Vignette_value)
        {
            // Despite the Preset in its name, it copies all nine screen-space reflection fields,
            // not just the preset pair.
            enable = screenSpaceReflections_enable;
            Preset_override = screenSpaceReflections_Preset_override;
            Preset_value = screenSpaceReflections_Preset_value;
            MaximumMarchDistance_override = screenSpaceReflections_MaximumMarchDistance_override;
            MaximumMarchDistance_value = screenSpaceReflections_MaximumMarchDistance_value;
            DistanceFade_override = screenSpaceReflections_DistanceFade_override;
            DistanceFade_value = screenSpaceReflections_DistanceFade_value;
            Vignette_override = screenSpaceReflections_Vignette_override;
            Vignette_value = screenSpaceReflections_Vignette_value;
        }

        //--------------------------------------------------------------
        public void SetScreenSpaceReflectionPresetParameter(bool enable, bool Preset_override, uint Preset_value, bool MaximumMarchDistance_override, float MaximumMarchDistance_value, bool DistanceFade_override, float DistanceFade_value, bool Vignette_override, float Vignette_value)
        {
            // Likewise overwrites all nine screen-space reflection fields, not only the preset.
            screenSpaceReflections_enable = enable;
            screenSpaceReflections_Preset_override = Preset_override;
            screenSpaceReflections_Preset_value = Preset_value;
            screenSpaceReflections_MaximumMarchDistance_override = MaximumMarchDistance_override;
            screenSpaceReflections_MaximumMarchDistance_value = MaximumMarchDistance_value;
            screenSpaceReflections_DistanceFade_override = DistanceFade_override;
            screenSpaceReflections_DistanceFade_value = DistanceFade_value;
            screenSpaceReflections_Vignette_override = Vignette_override;
            screenSpaceReflections_Vignette_value = Vignette_value;
        }

        //--------------------------------------------------------------
        public enum Vignette_Param
        {
            /// <summary>
            /// MODE = 1 maps to arguments 2 and 3, CENTER = 3 to arguments 6 and 7, and ROUNDED = 7
            /// to arguments 14 and 15, the last of the fifteen in the vignette Get and Set.
            /// </summary>
            ENABLE,
            MODE,
            COLOR,
            CENTER,
            INTENSITY,
            SMOOTHNESS,
            ROUNDNESS,
            ROUNDED,
        }

        /// <summary>
        /// Roundness is a float and Rounded is a bool, and each has its own override flag, so they
        /// are two independent settings despite their similar names.
        /// </summary>
        public bool vignette_enable = false;
        public bool vignette_Mode_override = false;
        public uint vignette_Mode_value;
        public bool vignette_color_override = false;
        public Color vignette_color_value;
        public bool vignette_Center_override = false;
        /// <summary>
        /// Center is one Vector2 under one override flag, so both axes are overridden together,
        /// unlike lens distortion's separate Center_X and Center_Y.
        /// </summary>
        public Vector2 vignette_Center_value;
        public bool vignette_Intensity_override = false;
        public float vignette_Intensity_value;
        public bool vignette_Smoothness_override = false;
        public float vignette_Smoothness_value;
        public bool vignette_Roundness_override = false;
        public float vignette_Roundness_value;
        public bool vignette_Rounded_override = false;
        public bool vignette_Rounded_value;

        //--------------------------------------------------------------
        public void GetVignetteParameter(ref bool enable, ref bool Mode_override, ref uint Mode_value, ref bool color_override, ref Color color_value, ref bool Center_override, ref Vector2 Center_value, ref bool Intensity_override, ref float Intensity_value, ref bool Smoothness_override, ref float Smoothness_value, ref bool Roundness_override, ref float Roundness_value, ref bool Rounded_override, ref bool Rounded_value)
        {
            // Copies fifteen fields, including the only Vector2 and the last Color value in the
            // class.
            enable = vignette_enable;
            Mode_override = vignette_Mode_override;
            Mode_value = vignette_Mode_value;
            color_override = vignette_color_override;
            color_value = vignette_color_value;
            Center_override = vignette_Center_override;
            Center_value = vignette_Center_value;
            Intensity_override = vignette_Intensity_override;
            Intensity_value = vignette_Intensity_value;
            Smoothness_override = vignette_Smoothness_override;
            Smoothness_value = vignette_Smoothness_value;
            Roundness_override = vignette_Roundness_override;
            Roundness_value = vignette_Roundness_value;
            Rounded_override = vignette_Rounded_override;
            Rounded_value = vignette_Rounded_value;
        }

        //--------------------------------------------------------------
        public void SetVignetteParameter(bool enable, bool Mode_override, uint Mode_value, bool color_override, Color color_value, bool Center_override, Vector2 Center_value, bool Intensity_override, float Intensity_value, bool Smoothness_override, float Smoothness_value, bool Roundness_override, float Roundness_value, bool Rounded_override, bool Rounded_value)
        {
            // Overwrites all fifteen vignette fields in the same order the getter reads them.
            vignette_enable = enable;
            vignette_Mode_override = Mode_override;
            vignette_Mode_value = Mode_value;
            vignette_color_override = color_override;
            vignette_color_value = color_value;
            vignette_Center_override = Center_override;
            vignette_Center_value = Center_value;
            vignette_Intensity_override = Intensity_override;
            vignette_Intensity_value = Intensity_value;
            vignette_Smoothness_override = Smoothness_override;
            vignette_Smoothness_value = Smoothness_value;
            vignette_Roundness_override = Roundness_override;
            vignette_Roundness_value = Roundness_value;
            vignette_Rounded_override = Rounded_override;
            vignette_Rounded_value = Rounded_value;
        }

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            // Returns the fixed POSTPROCESS tag, whatever flags or values are set.
            return IW_GimmickActionType.POSTPROCESS;
        }
    }
}
