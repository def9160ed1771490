/*
 * Encodes and decodes post-processing settings as flat byte records using the MrsGen readers and
 * writers, and reads the current settings out of a Unity PostProcessVolume profile. The writer
 * appends one vignette record at a cursor the caller owns and advances. The reader walks a
 * received buffer with a single running offset. It sets the volume's weight and priority, then,
 * for each bit set in a target flag, decodes that effect's fixed-width block and passes the values
 * to an Exec method. Every field is read at a fixed width and shares that offset, so writer and
 * reader must agree on field order byte for byte. The static Get methods copy an effect's enabled
 * value and each parameter's override state and value into ref arguments, and return false when
 * there is no volume or the profile lacks that effect.
 */
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Writes the vignette record into buffer starting at byteCounter and leaves byteCounter
        /// just past it, so calls can be chained to build a larger message. Every bool takes 1 byte
        /// and every u32 or f32 takes 4, giving 1 + 5 + 17 + 9 + 5 + 5 + 5 + 2 = 49 bytes. For
        /// example, a start of 13 ends at 62. Those widths, in that order, are the same ones the
        /// bit-1024 block of RecievePostProcess reads. The caller must size buffer for all 49
        /// bytes. The color, center and float values are written even when their flag is false, so
        /// the record length never changes.
        /// </summary>
        private void SendPostProcessVignette(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer, bool bEnable, bool bMode,uint valueMode,bool bColor,Color valueColor,bool bCenter,Vector2 valueCenter,bool bIntensity,float valueIntensity,bool bSmoothness,float valueSmoothness,bool bRoundness,float valueRoundness,bool bRounded,bool valueRounded)
        {
            // The leading bool takes one byte. Each later field is a bool flag followed by its
            // value, and the cursor moves by the width just written so the next field lands right
            // after it.
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;

            // The mode is sent as a 4-byte unsigned value, so whatever enum the caller holds must
            // be cast to uint before the call.
            MrsGen.set_bool(buffer, byteCounter, bMode);
            byteCounter += 1;
            MrsGen.set_u32(buffer, byteCounter, valueMode);
            byteCounter += 4;

            // The flag takes 1 byte and the color takes four floats in r, g, b, a order, 17 bytes
            // in all. The reader fills a Color from these in the same channel order.
            MrsGen.set_bool(buffer, byteCounter, bColor);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueColor.r);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.g);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.b);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.a);
            byteCounter += 4;


            // The center is two floats, x then y, 9 bytes including its flag.
            MrsGen.set_bool(buffer, byteCounter, bCenter);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueCenter.x);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueCenter.y);
            byteCounter += 4;

            // Intensity, smoothness and roundness share one shape: a 1-byte flag and a 4-byte
            // float.
            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;
            
            MrsGen.set_bool(buffer, byteCounter, bSmoothness);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueSmoothness);
            byteCounter += 4;

            MrsGen.set_bool(buffer, byteCounter, bRoundness);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueRoundness);
            byteCounter += 4;

            // The last pair is two bools, so the record ends with 2 bytes rather than a flag plus
            // a 4-byte value.
            MrsGen.set_bool(buffer, byteCounter, bRounded);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, valueRounded);
            byteCounter += 1;

        }


        /// <summary>
        /// Applies a received post-processing message to the PostProcessVolume on the sync object's
        /// GameObject. The header is an enable byte at offset 0, then a u32 target flag at 1,
        /// weight at 5 and priority at 9, so effect blocks start at offset 13. Blocks follow in
        /// ascending bit order (1, 2, 4, 8, 32, 64, 128, 256, 512, 1024), and only the blocks whose
        /// bit is set are present. data must be long enough for the header plus every selected
        /// block, because each read goes straight to its offset.
        /// </summary>
        private void RecievePostProcess(IW_GimmickSynchronize obj, byte[] data)
        {
            // The message is dropped without reading anything when the object has no volume, so
            // the same message can reach objects that lack one.
            var postVolume = obj.gameObject.GetComponent<PostProcessVolume>();
            if (postVolume == null) return;


            // When the enable byte is false, nothing is read or changed, including weight and
            // priority. The volume keeps its previous state.
            bool bEnable = MrsGen.get_bool(data, 0);
            if (bEnable)
            {
                // index is the one cursor shared by every block below. Each block advances it by
                // its full width, so a block that is skipped leaves later blocks starting earlier.
                uint index = 1;

                // The flag is read as a u32 and cast to the action's PostProcessTargetFlag. The
                // tests below convert it to int and check single bits, so several effects can
                // arrive in one message.
                var targetFlag =(IW_GimmickAction_PostProcess.PostProcessTargetFlag) MrsGen.get_u32(data, index);
                index += 4;

                // Weight and priority are written straight onto the volume before any effect block
                // is handled. They are applied whenever the message is enabled, even if no flag
                // bit is set.
                postVolume.weight = MrsGen.get_f32(data, index);
                index += 4;
                postVolume.priority = MrsGen.get_f32(data, index);
                index += 4;
                // This is the ambient occlusion block, 31 bytes: 6 for mode, 5 for intensity, 5
                // for thickness, 13 for the rgb color and 2 for ambient-only. For example, a flag
                // of 5 reads this block from 13 to 44 and the bloom block from 44 to 90.
                if ((1&(int)targetFlag)!=0)
                {
                    // The block opens with two bools and then a u32. The same three-field prefix
                    // (bool, bool, value) starts most of the blocks below.
                    bool bModeOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bModeEnable = MrsGen.get_bool(data, index);
                    index += 1;
                    uint modeValue = MrsGen.get_u32(data, index);
                    index += 4;

                    bool bIntensityOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float intensityValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bThicknessModifierOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float thicknessModifierValue = MrsGen.get_f32(data, index);
                    index += 4;

                    
                    // Only three color channels are sent here, 12 bytes. Alpha is never read.
                    bool bColorOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    // Starting from Color.black keeps alpha at 1, since only r, g and b are
                    // overwritten below.
                    var colorValue = Color.black;
                    colorValue.r = MrsGen.get_f32(data, index);
                    index += 4;

                    colorValue.g = MrsGen.get_f32(data, index);
                    index += 4;
                    colorValue.b = MrsGen.get_f32(data, index);
                    index += 4;

                    // ambientOnly closes the block with a flag and a bool value, 2 bytes, rather
                    // than a float.
                    bool bAmbientOnlyOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool ambientOnlyEnable = MrsGen.get_bool(data, index);
                    index += 1;

                    // The decoded values go to ExecAmbientOcculusion together with the volume.
                    // Every value is decoded whatever its override flag says, and the flags travel
                    // alongside so the callee can choose what to apply.
                    ExecAmbientOcculusion(postVolume, bModeOverride, bModeEnable, modeValue, bIntensityOverride, intensityValue, bThicknessModifierOverride, thicknessModifierValue, bColorOverride, colorValue, bAmbientOnlyOverride, ambientOnlyEnable);
                }
                // This is the auto exposure block, 40 bytes: 10 for filtering (two bools and two
                // floats), then six 5-byte flag-and-value pairs.
                if ((2 & (int)targetFlag) != 0)
                {
                    bool bFilteringOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bFilteringEnable = MrsGen.get_bool(data, index);
                    index += 1;
                    // Filtering arrives as two separate floats and is rebuilt into a Vector2 only
                    // at the call below.
                    float filteringValue_X = MrsGen.get_f32(data, index);
                    index += 4;

                    float filteringValue_Y = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bMinimumOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float minimunValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bMaximumOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float maximunValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bExposureCompensationOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float exposureCompensationValue = MrsGen.get_f32(data, index);
                    index += 4;


                    // The type travels as a u32, matching the uint cast of eyeAdaptation in
                    // GetAutoExposureParam.
                    bool bTypeOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    uint typeValue = MrsGen.get_u32(data, index);
                    index += 4;

                    bool bSpeedUpOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float speedUpValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bSpeedDownOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float speedDownValue = MrsGen.get_f32(data, index);
                    index += 4;

                    ExecPostProcessAutoExposure(postVolume, bFilteringOverride, bFilteringEnable, new Vector2(filteringValue_X, filteringValue_Y), bMinimumOverride, minimunValue, bMaximumOverride, maximunValue, bExposureCompensationOverride, exposureCompensationValue, bTypeOverride, typeValue, bSpeedUpOverride, speedUpValue, bSpeedDownOverride, speedDownValue);

                }
                // This is the bloom block, 46 bytes: 6 for intensity, five 5-byte float pairs, 13
                // for the rgb color and 2 for fast mode.
                if ((4 & (int)targetFlag) != 0)
                {
                    bool bIntensityOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bIntensityEnable = MrsGen.get_bool(data, index);
                    index += 1;
                    float intensityValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bThresholdOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float thresholdValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bSoftKneeOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float softKneeValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bClampOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float clampValue = MrsGen.get_f32(data, index);
                    index += 4;


                    bool bDiffusionOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float diffusionValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bAnamorphicRatioOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float anamorphicRatioValue = MrsGen.get_f32(data, index);
                    index += 4;



                    // As in the ambient occlusion block, the color flag is followed by three
                    // floats only.
                    bool bColorOverride = MrsGen.get_bool(data, index);
                    index += 1;

                    // Bloom starts from Color.white instead of black. Either way alpha stays 1,
                    // because only r, g and b are replaced.
                    var colorValue = Color.white;
                    colorValue.r = MrsGen.get_f32(data, index);
                    index += 4;

                    colorValue.g = MrsGen.get_f32(data, index);
                    index += 4;
                    colorValue.b = MrsGen.get_f32(data, index);
                    index += 4;


                    // Fast mode is a flag followed by a bool, 2 bytes, and it ends the bloom
                    // block.
                    bool bFastModeOverride = MrsGen.get_bool(data, index);
                    index += 1;

                    bool fastModeEnable = MrsGen.get_bool(data, index);
                    index += 1;


                    ExecPostProcessBloom(postVolume, bIntensityOverride, bIntensityEnable, intensityValue, bThresholdOverride, thresholdValue, bSoftKneeOverride, softKneeValue, bClampOverride, clampValue, bDiffusionOverride, diffusionValue, bAnamorphicRatioOverride, anamorphicRatioValue, bColorOverride, colorValue  , bFastModeOverride, fastModeEnable);
                }
                // This is the chromatic aberration block, 8 bytes: 6 for intensity and 2 for fast
                // mode. Bit 16 is not tested, so the next block read after this one is the one for
                // bit 32.
                if ((8 & (int)targetFlag) != 0)
                {
                    bool bIntensityOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bIntensityEnable = MrsGen.get_bool(data, index);
                    index += 1;
                    float intensityValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bFastModeOverride = MrsGen.get_bool(data, index);
                    index += 1;

                    bool fastModeEnable = MrsGen.get_bool(data, index);
                    index += 1;

                    ExecPostProcessChromaticAberration(postVolume, bIntensityOverride, bIntensityEnable, intensityValue, bFastModeOverride, fastModeEnable);
                }
                // This is the depth of field block, 21 bytes: 6 for focus distance, 5 each for
                // aperture and focal length, and 5 for kernel size.
                if ((32 & (int)targetFlag) != 0)
                {
                    bool bFocusDistanceOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bFocusDistanceEnable = MrsGen.get_bool(data, index);
                    index += 1;
                    float focusDistanceValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bApertureOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float apertureValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bFocalLengthOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float focalLengthValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bKernelSizeOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    // Kernel size comes as a u32, the same width GetDepthOfFieldParameter produces
                    // by casting dof.kernelSize to uint.
                    uint kernelSizeValue = MrsGen.get_u32(data, index);
                    index += 4;

                    ExecDepthOfField(postVolume,bFocusDistanceOverride,bFocusDistanceEnable, focusDistanceValue,bApertureOverride, apertureValue ,bFocalLengthOverride, focalLengthValue, bKernelSizeOverride, kernelSizeValue);

                }
                // This is the grain block, 18 bytes. It is the only block that opens with four
                // bools in a row: colored override and value, then intensity override and a second
                // bool, before the intensity float.
                if ((64 & (int)targetFlag) != 0)
                {
                    // The colored value is read as a bool, not as a number, so its 1-byte width
                    // must match what the sender wrote.
                    bool bColoredOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bColoredEnable = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bIntensityOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bIntensityEnable = MrsGen.get_bool(data, index);
                    index += 1;
                    float intensityValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bSizeOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float sizeValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bLumcontibOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float lumcontibValue = MrsGen.get_f32(data, index);
                    index += 4;

                    ExecPostProcessGrain(postVolume, bColoredOverride, bColoredEnable, bIntensityOverride, bIntensityEnable, intensityValue, bSizeOverride,sizeValue,bLumcontibOverride,lumcontibValue);

                }
                // This is the lens distortion block, 31 bytes: 6 for intensity, then five 5-byte
                // pairs for the x and y multipliers, center x, center y and scale.
                if ((128 & (int)targetFlag) != 0)
                {
                    bool bIntensityOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bIntensityEnable = MrsGen.get_bool(data, index);
                    index += 1;
                    float intensityValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bX_MultiplierOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float x_Multiplier = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bY_MultiplierOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float y_Multiplier = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bCenter_X_Override = MrsGen.get_bool(data, index);
                    index += 1;
                    float center_X = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bCenter_Y_Override = MrsGen.get_bool(data, index);
                    index += 1;
                    float center_Y = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bScaleOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float scale = MrsGen.get_f32(data, index);
                    index += 4;

                    ExecPostProcessLensDistortion(postVolume, bIntensityOverride,bIntensityEnable,intensityValue,bX_MultiplierOverride, x_Multiplier,bY_MultiplierOverride, y_Multiplier,bCenter_X_Override, center_X,bCenter_Y_Override, center_Y,bScaleOverride,scale);

                }
                // This is the motion blur block, 11 bytes: 6 for shutter angle and 5 for sample
                // count.
                if ((256 & (int)targetFlag) != 0)
                {
                    bool bShutterAngleOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bShutterAngleEnable = MrsGen.get_bool(data, index);
                    index += 1;
                    float shutterAngleValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bSampleCountOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    // Sample count is the only field read as a signed i32, matching the int that
                    // GetMotionBlurParameter returns.
                    int sampleCountValue = MrsGen.get_i32(data, index);
                    index += 4;

                    ExecPostProcessMotionBlur(postVolume, bShutterAngleOverride, bShutterAngleEnable, shutterAngleValue, bSampleCountOverride, sampleCountValue);
                }
                // This is the screen-space reflections block, 21 bytes: 6 for quality, which is a
                // u32, then three 5-byte float pairs.
                if ((512 & (int)targetFlag) != 0)
                {
                    bool bQualityOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bQualityEnable = MrsGen.get_bool(data, index);
                    index += 1;
                    uint qualityValue = MrsGen.get_u32(data, index);
                    index += 4;

                    bool bMaximumMarchDistanceOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float maximumMarchDistanceValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bDistanceFadeOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float distanceFadeValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bVignetteOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float vignetteValue = MrsGen.get_f32(data, index);
                    index += 4;


                    ExecScreenSpaceReflections(postVolume, bQualityOverride,bQualityEnable,qualityValue,bMaximumMarchDistanceOverride, maximumMarchDistanceValue,bDistanceFadeOverride, distanceFadeValue,bVignetteOverride,vignetteValue);
                }
                // This is the vignette block, 49 bytes, laid out with the same field widths
                // SendPostProcessVignette writes. It is the last bit tested, so nothing after it
                // is read even if the buffer has more bytes.
                if ((1024 & (int)targetFlag) != 0)
                {
                    bool bCenterOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool bCenterEnable = MrsGen.get_bool(data, index);
                    index += 1;
                    uint centerValue = MrsGen.get_u32(data, index);
                    index += 4;

                    bool bColorOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    // Unlike the bloom and ambient occlusion blocks, vignette reads all four
                    // channels. The Color.black start value is therefore fully overwritten, alpha
                    // included.
                    Color colorValue = Color.black;
                    colorValue.r = MrsGen.get_f32(data, index);
                    index += 4;
                    colorValue.g = MrsGen.get_f32(data, index);
                    index += 4;
                    colorValue.b = MrsGen.get_f32(data, index);
                    index += 4;
                    colorValue.a = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bCenterSpecifyValueOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    Vector2 centerSpecifyValue = Vector2.zero;
                    centerSpecifyValue.x = MrsGen.get_f32(data, index);
                    index += 4;
                    centerSpecifyValue.y = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bIntensityOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float intensityValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bSmoothnessOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float smoothnessValue = MrsGen.get_f32(data, index);
                    index += 4;

                    bool bRoundnessOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    float roundValue = MrsGen.get_f32(data, index);
                    index += 4;

                    // The rounded setting is a flag and a bool, and it is the final 2 bytes of the
                    // message when bit 1024 is set.
                    bool bRoundedOverride = MrsGen.get_bool(data, index);
                    index += 1;
                    bool roundEnable = MrsGen.get_bool(data, index);
                    index += 1;

                    // The center value is passed on as the raw uint read above. Any conversion
                    // back to an enum happens in ExecPostProcessVignette.
                    ExecPostProcessVignette(postVolume, bCenterOverride, bCenterEnable, centerValue,bColorOverride, colorValue,bCenterSpecifyValueOverride,centerSpecifyValue,bIntensityOverride,intensityValue,bSmoothnessOverride,smoothnessValue,bRoundnessOverride,roundValue,bRoundedOverride,roundEnable);


                }
                
            }
        }
        

        /// <summary>
        /// Reads the ambient occlusion settings from the volume's profile into the ref arguments.
        /// It returns false with every ref left as the caller passed it when the volume is null or
        /// the profile has no AmbientOcclusion. Otherwise it returns true with all refs filled. For
        /// each parameter, the b-prefixed ref receives overrideState and the value ref receives
        /// value. bEnable is the exception: it takes the enabled parameter's value, not its
        /// override state.
        /// </summary>
        public static bool GetAmbientOcculusionParam(PostProcessVolume postVolume, ref bool bEnable, ref bool bMode, ref uint valueMode, ref bool bIntensity, ref float valueIntensity,ref bool bThicknessModifier,ref float valueThicknessModifier, ref bool bColor, ref Color valueColor,ref bool bAmbientOnly, ref bool valueAmbientOnly)
        {
            // This null test is the only guard before the profile is used. The profile itself is
            // dereferenced directly on the next line.
            if (postVolume == null) return false;
            // HasSettings is checked first so GetSetting is only called for an effect the profile
            // actually contains.
            if (!postVolume.profile.HasSettings<AmbientOcclusion>()) return false;
            var ambientOcclusion = postVolume.profile.GetSetting<AmbientOcclusion>();


            bEnable = ambientOcclusion.enabled.value;

            bMode = ambientOcclusion.mode.overrideState;
            // The mode enum is cast to uint so it fits the 4-byte unsigned field used on the wire.
            valueMode = (uint)ambientOcclusion.mode.value;

            bIntensity = ambientOcclusion.intensity.overrideState;
            valueIntensity = ambientOcclusion.intensity.value;

            bThicknessModifier = ambientOcclusion.thicknessModifier.overrideState;
            valueThicknessModifier = ambientOcclusion.thicknessModifier.value;

            bColor = ambientOcclusion.color.overrideState;
            valueColor = ambientOcclusion.color.value;

            bAmbientOnly = ambientOcclusion.ambientOnly.overrideState;
            valueAmbientOnly = ambientOcclusion.ambientOnly.value;


            return true;
        }

        /// <summary>
        /// Works like GetAmbientOcculusionParam, for AutoExposure. The ref order is enable,
        /// filtering, minimum, maximum, exposure compensation, type, speed up and speed down, which
        /// is the same order and types the bit-2 block of RecievePostProcess reads.
        /// </summary>
        public static bool GetAutoExposureParam(PostProcessVolume postVolume, ref bool bEnable, ref bool bFiltering, ref Vector2 valueFiltering, ref bool bMinimum, ref float valueMinimum, ref bool bMaximum, ref float valueMaximum, ref bool bExposureCompensation, ref float valueExposureCompensation,ref bool bType,ref uint valueType,ref bool bSpeedUp, ref float valueSpeedUp, ref bool bSpeedDown, ref float valueSpeedDown)
        {
            if (postVolume == null) return false;
            if (!postVolume.profile.HasSettings<AutoExposure>()) return false;
            var autoExposure = postVolume.profile.GetSetting<AutoExposure>();


            bEnable = autoExposure.enabled.value;

            bFiltering = autoExposure.filtering.overrideState;
            // Filtering is copied as a whole Vector2 here, while the wire form splits it into two
            // floats.
            valueFiltering = autoExposure.filtering.value;

            bMinimum = autoExposure.minLuminance.overrideState;
            valueMinimum = autoExposure.minLuminance.value;

            bMaximum = autoExposure.maxLuminance.overrideState;
            valueMaximum = autoExposure.maxLuminance.value;

            bExposureCompensation = autoExposure.keyValue.overrideState;
            valueExposureCompensation = autoExposure.keyValue.value;

            bType = autoExposure.eyeAdaptation.overrideState;
            // eyeAdaptation is an enum and is cast to uint to match the u32 type field.
            valueType = (uint)autoExposure.eyeAdaptation.value;

            bSpeedUp = autoExposure.speedUp.overrideState;
            valueSpeedUp = autoExposure.speedUp.value;

            bSpeedDown = autoExposure.speedDown.overrideState;
            valueSpeedDown = autoExposure.speedDown.value;


            return true;
        }
        /// <summary>
        /// Works like the other Get methods, for Bloom. It returns false with the refs untouched
        /// when the volume is null or there are no Bloom settings. The fields come out in the same
        /// order the bit-4 block reads them.
        /// </summary>
        public static bool GetPostProcessBloomParam(PostProcessVolume postVolume, ref bool bEnable, ref bool bIntensity , ref float valueIntensity, ref bool bThreshold , ref float valueThreshold, ref bool bSoftKnee , ref float valueSoftKnee, ref bool bClamp , ref float valueClamp, ref bool bDiffusion , ref float valueDiffusion, ref bool bAnamorphicRatio , ref float valueAnamorphicRatio, ref bool bColor , ref Color valueColor, ref bool bFastMode , ref bool valueFastMode)
        {
            if (postVolume == null) return false;
            if (!postVolume.profile.HasSettings<Bloom>()) return false;
            var bloom = postVolume.profile.GetSetting<Bloom>();


            bEnable = bloom.enabled.value;

            bIntensity = bloom.intensity.overrideState;
            valueIntensity = bloom.intensity.value;

            bThreshold = bloom.threshold.overrideState;
            valueThreshold = bloom.threshold.value;

            bSoftKnee = bloom.softKnee.overrideState;
            valueSoftKnee = bloom.softKnee.value;

            bClamp = bloom.clamp.overrideState;
            valueClamp = bloom.clamp.value;

            bDiffusion = bloom.diffusion.overrideState;
            valueDiffusion = bloom.diffusion.value;

            bAnamorphicRatio = bloom.anamorphicRatio.overrideState;
            valueAnamorphicRatio = bloom.anamorphicRatio.value;

            bColor = bloom.color.overrideState;
            // The full Color is returned, alpha included, even though the bloom block on the
            // receive side carries only r, g and b.
            valueColor = bloom.color.value;

            bFastMode = bloom.fastMode.overrideState;
            valueFastMode = bloom.fastMode.value;


            return true;
        }
        /// <summary>
        /// Works like the other Get methods, for ChromaticAberration. Its five refs line up in
        /// order and type with the 8-byte bit-8 block: enable, intensity flag and value, fast-mode
        /// flag and value.
        /// </summary>
        public static bool GetChromaticAberrationParameter(PostProcessVolume postVolume, ref bool bEnable, ref bool bIntensity, ref float valueIntensity, ref bool bFastMode, ref bool valueFastMode)
        {
            if (postVolume == null) return false;
            if (!postVolume.profile.HasSettings<ChromaticAberration>()) return false;
            var chromaticAberration = postVolume.profile.GetSetting<ChromaticAberration>();


            bEnable = chromaticAberration.enabled.value;

            bIntensity = chromaticAberration.intensity.overrideState;
            valueIntensity = chromaticAberration.intensity.value;

            bFastMode = chromaticAberration.fastMode.overrideState;
            valueFastMode = chromaticAberration.fastMode.value;

            return true;
        }

        /// <summary>
        /// Works like the other Get methods, for DepthOfField. The kernelSize parameter is reported
        /// through the refs named MaxBlurSize, so those two names refer to the same setting.
        /// </summary>
        public static bool GetDepthOfFieldParameter(PostProcessVolume postVolume, ref bool bEnable, ref bool bFocusDistance, ref float valueFocusDistance, ref bool bAperture, ref float valueAperture, ref bool bFocalLength, ref float valueFocalLength,ref bool bMaxBlurSize,ref uint valueMaxBlurSize)
        {
            if (postVolume == null) return false;
            if (!postVolume.profile.HasSettings<DepthOfField>()) return false;
            var dof = postVolume.profile.GetSetting<DepthOfField>();


            bEnable = dof.enabled.value;

            bFocusDistance = dof.focusDistance.overrideState;
            valueFocusDistance = dof.focusDistance.value;

            bAperture = dof.aperture.overrideState;
            valueAperture = dof.aperture.value;

            bFocalLength = dof.focalLength.overrideState;
            valueFocalLength = dof.focalLength.value;

            bMaxBlurSize = dof.kernelSize.overrideState;
            // kernelSize is an enum and is cast to uint, the same width as the u32 the bit-32
            // block reads.
            valueMaxBlurSize = (uint)dof.kernelSize.value;

            return true;
        }


        /// <summary>
        /// Works like the other Get methods, for Grain. colored is a bool parameter, so both its
        /// override state and its value come back as bools. lumContrib is reported through the
        /// LuminanceContribution refs.
        /// </summary>
        public static bool GetGrainParameter(PostProcessVolume postVolume, ref bool bEnable, ref bool bColored ,ref bool valueColored, ref bool bIntensity, ref float valueIntensity,ref bool bSize, ref float valueSize,ref bool bLuminanceContribution,ref float valueLuminanceContribution)
        {
            if (postVolume == null) return false;
            if (!postVolume.profile.HasSettings<Grain>()) return false;
            var grain = postVolume.profile.GetSetting<Grain>();


            bEnable = grain.enabled.value;

            bColored = grain.colored.overrideState;
            valueColored = grain.colored.value;

            bIntensity = grain.intensity.overrideState;
            valueIntensity = grain.intensity.value;

            bSize = grain.size.overrideState;
            valueSize = grain.size.value;

            bLuminanceContribution = grain.lumContrib.overrideState;
            valueLuminanceContribution = grain.lumContrib.value;

            return true;
        }

        /// <summary>
        /// Works like the other Get methods, for LensDistortion. intensityX and intensityY are
        /// reported through the X_Multiplier and Y_Multiplier refs, and centerX and centerY through
        /// the Center refs, in the same order the bit-128 block reads them.
        /// </summary>
        public static bool GetLensDistortionParameter(PostProcessVolume postVolume, ref bool bEnable, ref bool bIntensity, ref float valueIntensity,ref bool bX_Multiplier , ref float valueX_Multiplier, ref bool bY_Multiplier , ref float valueY_Multiplier,ref bool bCenter_X , ref float valueCenter_X, ref bool bCenter_Y , ref float valueCenter_Y,ref bool bScale , ref float valueScale)
        {
            if (postVolume == null) return false;
            if (!postVolume.profile.HasSettings<LensDistortion>()) return false;
            var lensDistortion = postVolume.profile.GetSetting<LensDistortion>();


            bEnable = lensDistortion.enabled.value;

            bIntensity = lensDistortion.intensity.overrideState;
            valueIntensity = lensDistortion.intensity.value;

            bX_Multiplier = lensDistortion.intensityX.overrideState;
            valueX_Multiplier = lensDistortion.intensityX.value;

            bY_Multiplier = lensDistortion.intensityY.overrideState;
            valueY_Multiplier = lensDistortion.intensityY.value;

            bCenter_X = lensDistortion.centerX.overrideState;
            valueCenter_X = lensDistortion.centerX.value;

            bCenter_Y = lensDistortion.centerY.overrideState;
            valueCenter_Y = lensDistortion.centerY.value;

            bScale = lensDistortion.scale.overrideState;
            valueScale = lensDistortion.scale.value;

            return true;
        }

        /// <summary>
        /// Works like the other Get methods, for MotionBlur: the enabled value, then shutter angle
        /// and sample count, each with its override state. It returns false with the refs unchanged
        /// when the volume or the MotionBlur settings are missing.
        /// </summary>
        public static bool GetMotionBlurParameter(PostProcessVolume postVolume, ref bool bEnable, ref bool bShutterAngle, ref float valueShutterAngle, ref bool bSampleCount, ref int valueSampleCount)
        {
            if (postVolume == null) return false;
            if (!postVolume.profile.HasSettings<MotionBlur>()) return false;
            var motionBlur = postVolume.profile.GetSetting<MotionBlur>();


            bEnable = motionBlur.enabled.value;

            bShutterAngle = motionBlur.shutterAngle.overrideState;
            valueShutterAngle = motionBlur.shutterAngle.value;

            bSampleCount = motionBlur.sampleCount.overrideState;
            // sampleCount is an int parameter and is returned unconverted, matching the signed i32
            // the bit-256 block reads.
            valueSampleCount = motionBlur.sampleCount.value;

            return true;
        }

    }
}
