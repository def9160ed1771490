/*
 * Applies a post-processing gimmick action to a PostProcessVolume, or packs it into a byte message
 * for synchronization instead. OperatePostProcess is the entry point. It rejects a null volume,
 * then asks NeedCast whether to send. If not, SetCallPostProcess applies the effects directly
 * through the Exec methods; if so, SetSendData serializes them and hands the buffer to
 * SendSynchronize. Both paths walk the action's postProcessTarget bit mask in the same fixed
 * effect order and read each effect's settings through the action's getters as b-prefixed flag and
 * value pairs. In the send path one ref byte cursor is threaded through every Send method, so each
 * section starts where the previous one ended.
 */
using UnityEngine;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using UnityEngine.Rendering.PostProcessing;
using IwSdk.Component.Gimmick;
using UnityEngine.Video;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        #region PostProcess
        /// <summary>
        /// PostProcess実行
        /// </summary>
        /// <param name="postVolume">実行対象PostProcessVolume</param>
        /// <param name="sync">ギミック同期送信情報</param>
        /// <param name="action">ギミックアクション</param>
        private void SetCallPostProcess(IW_GimmickBase gimmic, PostProcessVolume postVolume, IW_GimmickSynchronize sync, IW_GimmickAction_PostProcess action)
        {
            // First of ten mask tests, one per effect. A block runs only when its bit is set in
            // postProcessTarget, so a target with, say, the Bloom and Grain bits runs exactly
            // those two blocks, and this call touches no other effect on the volume. The block
            // order here matches SetSendData, so applying locally and serializing visit effects in
            // the same sequence.
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.AmbientOcclusion) != 0)
            {
                // Each block declares fresh locals and passes them by ref to the action's getter.
                // These starting values (false, 0, Color.black) are what reach
                // ExecAmbientOcculusion for any slot the getter leaves unassigned.
                bool bEnable = false;
                bool bMode = false;
                uint valueMode = 0;
                bool bIntensity = false;
                float valueIntensity = 0f;
                bool bThicknessModifier = false;
                float valueThicknessModifier = 0f;
                bool bColor = false;
                Color valueColor = Color.black;
                bool bAmbientOnly = false;
                bool valueAmbientOnly = false;
                // The getter's eleven ref arguments are forwarded in the same order to
                // ExecAmbientOcculusion, with the target volume in front.
                action.GetAmbientOcculusion(ref bEnable, ref bMode, ref valueMode, ref bIntensity, ref valueIntensity, ref bThicknessModifier, ref valueThicknessModifier, ref bColor, ref valueColor, ref bAmbientOnly, ref valueAmbientOnly);
                ExecAmbientOcculusion(postVolume, bEnable, bMode, valueMode, bIntensity, valueIntensity, bThicknessModifier, valueThicknessModifier, bColor, valueColor, bAmbientOnly, valueAmbientOnly);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.AutoExposure) != 0)
            {
                bool bEnable = false;
                bool bFiltering = false;
                // Filtering is a two-component vector that starts at zero; the send path writes it
                // as two separate floats, x then y.
                Vector2 valueFiltering = new Vector2();
                bool bMinimum = false;
                float valueMinimum = 0f;
                bool bMaximum = false;
                float valueMaximum = 0f;
                bool bExposureCompensation = false;
                float valueExposureCompensation = 0f;
                bool bType = false;
                // The exposure type is held as a uint rather than an enum, the same representation
                // SendPostProcessAutoExposure writes as a 4-byte u32.
                uint valueType = 0;
                bool bSpeedUp = false;
                float valueSpeedUp = 0f;
                bool bSpeedDown = false;
                float valueSpeedDown = 0f;
                // Fifteen ref slots: the enable flag, a filtering flag with its vector, then six
                // flag and value pairs, passed unchanged to ExecPostProcessAutoExposure.
                action.GetAutoExposure(ref bEnable, ref bFiltering, ref valueFiltering, ref bMinimum, ref valueMinimum, ref bMaximum, ref valueMaximum, ref bExposureCompensation, ref valueExposureCompensation, ref bType, ref valueType, ref bSpeedUp, ref valueSpeedUp, ref bSpeedDown, ref valueSpeedDown);
                ExecPostProcessAutoExposure(postVolume, bEnable, bFiltering, valueFiltering, bMinimum, valueMinimum, bMaximum, valueMaximum, bExposureCompensation, valueExposureCompensation, bType, valueType, bSpeedUp, valueSpeedUp, bSpeedDown, valueSpeedDown);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.Bloom) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0f;
                bool bThreshold = false;
                float valueThreshold = 0f;
                bool bSoftKnee = false;
                float valueSoftKnee = 0f;
                bool bClamp = false;
                float valueClamp = 0f;
                bool bDiffusion = false;
                float valueDiffusion = 0f;
                bool bAnamorphicRatio = false;
                float valueAnamorphicRatio = 0f;
                bool bColor = false;
                // Bloom starts its colour at Color.white, unlike the black starting value used for
                // ambient occlusion and vignette, so an unassigned colour slot here arrives as
                // white.
                Color valueColor = Color.white;
                bool bFastMode = false;
                bool valueFastMode = false;
                action.GetBloomParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bThreshold, ref valueThreshold, ref bSoftKnee, ref valueSoftKnee, ref bClamp, ref valueClamp, ref bDiffusion, ref valueDiffusion, ref bAnamorphicRatio, ref valueAnamorphicRatio, ref bColor, ref valueColor, ref bFastMode, ref valueFastMode);
                ExecPostProcessBloom(postVolume, bEnable, bIntensity, valueIntensity, bThreshold, valueThreshold, bSoftKnee, valueSoftKnee, bClamp, valueClamp, bDiffusion, valueDiffusion, bAnamorphicRatio, valueAnamorphicRatio, bColor, valueColor, bFastMode, valueFastMode);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.ChromaticAberration) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0f;
                bool bFastMode = false;
                bool valueFastMode = false;
                action.GetChromaticAberrationParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bFastMode, ref valueFastMode);
                // Chromatic aberration has the smallest set of settings: an enable flag, one
                // intensity pair and a fast-mode pair whose value is itself a bool.
                ExecPostProcessChromaticAberration(postVolume, bEnable, bIntensity, valueIntensity, bFastMode, valueFastMode);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.DepthOfField) != 0)
            {
                bool bEnable = false;
                bool bFocusDistance = false;
                float valueFocusDistance = 0f;
                bool bAperture = false;
                float valueAperture = 0f;
                bool bFocalLength = false;
                float valueFocalLength = 0f;
                bool bMaxBlurSize = false;
                // Max blur size is carried as uint, not float, matching the u32 that
                // SendPostProcessDepthOfField writes for it.
                uint valueMaxBlurSize = 0;
                action.GetDepthOfFieldParameter(ref bEnable, ref bFocusDistance, ref valueFocusDistance, ref bAperture, ref valueAperture, ref bFocalLength, ref valueFocalLength, ref bMaxBlurSize, ref valueMaxBlurSize);
                ExecDepthOfField(postVolume, bEnable, bFocusDistance, valueFocusDistance, bAperture, valueAperture, bFocalLength, valueFocalLength, bMaxBlurSize, valueMaxBlurSize);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.Grain) != 0)
            {
                bool bEnable = false;
                // Grain's colored setting pairs a flag with a bool value, so in the send path it
                // costs two bytes instead of a flag plus a four-byte float.
                bool bColored = false;
                bool valueColored = false;
                bool bIntensity = false;
                float valueIntensity = 0f;
                bool bSize = false;
                float valueSize = 0f;
                bool bLuminanceContribution = false;
                float valueLuminanceContribution = 0f;
                action.GetGrainParameter(ref bEnable, ref bColored, ref valueColored, ref bIntensity, ref valueIntensity, ref bSize, ref valueSize, ref bLuminanceContribution, ref valueLuminanceContribution);
                ExecPostProcessGrain(postVolume, bEnable, bColored, valueColored, bIntensity, valueIntensity, bSize, valueSize, bLuminanceContribution, valueLuminanceContribution);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.LensDistortion) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0f;
                // Lens distortion carries five independent flag and value pairs after its enable
                // flag: intensity, the two axis multipliers, the two centre coordinates and scale.
                bool bX_Multiplier = false;
                float valueX_Multiplier = 0f;
                bool bY_Multiplier = false;
                float valueY_Multiplier = 0f;
                bool bCenter_X = false;
                float valueCenter_X = 0f;
                bool bCenter_Y = false;
                float valueCenter_Y = 0f;
                bool bScale = false;
                float valueScale = 0f;
                action.GetLensDistortionParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bX_Multiplier, ref valueX_Multiplier, ref bY_Multiplier, ref valueY_Multiplier, ref bCenter_X, ref valueCenter_X, ref bCenter_Y, ref valueCenter_Y, ref bScale, ref valueScale);
                ExecPostProcessLensDistortion(postVolume, bEnable, bIntensity, valueIntensity, bX_Multiplier, valueX_Multiplier, bY_Multiplier, valueY_Multiplier, bCenter_X, valueCenter_X, bCenter_Y, valueCenter_Y, bScale, valueScale);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.MotionBlur) != 0)
            {
                bool bEnable = false;
                bool bShutterAngle = false;
                float valueShutterAngle = 0f;
                bool bSampleCount = false;
                // Sample count is a signed int, the only signed integer among these settings; the
                // send path writes it with set_i32 rather than set_u32.
                int valueSampleCount = 0;
                action.GetMotionBlurParameter(ref bEnable, ref bShutterAngle, ref valueShutterAngle, ref bSampleCount, ref valueSampleCount);
                ExecPostProcessMotionBlur(postVolume, bEnable, bShutterAngle, valueShutterAngle, bSampleCount, valueSampleCount);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.ScreenSpaceReflections) != 0)
            {
                bool bEnable = false;
                bool bPreset = false;
                // The reflection preset travels as a plain uint; how numbers map to presets is
                // left to the getter and ExecScreenSpaceReflections.
                uint valuePreset = 0;
                bool bMaximumMarchDistance = false;
                float valueMaximumMarchDistance = 0f;
                bool bDistanceFade = false;
                float valueDistanceFade = 0f;
                bool bVignette = false;
                float valueVignette = 0f;
                action.GetScreenSpaceReflectionPresetParameter(ref bEnable, ref bPreset, ref valuePreset, ref bMaximumMarchDistance, ref valueMaximumMarchDistance, ref bDistanceFade, ref valueDistanceFade, ref bVignette, ref valueVignette);
                ExecScreenSpaceReflections(postVolume, bEnable, bPreset, valuePreset, bMaximumMarchDistance, valueMaximumMarchDistance, bDistanceFade, valueDistanceFade, bVignette, valueVignette);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.Vignette) != 0)
            {
                bool bEnable = false;
                bool bMode = false;
                uint valueMode = 0;
                bool bColor = false;
                Color valueColor = Color.black;
                bool bCenter = false;
                // The vignette centre starts at (0.5, 0.5), because Vector2.one scaled by 0.5
                // gives 0.5 in both components.
                Vector2 valueCenter = Vector2.one * 0.5f;
                bool bIntensity = false;
                float valueIntensity = 0f;
                bool bSmoothness = false;
                float valueSmoothness = 0f;
                bool bRoundness = false;
                float valueRoundness = 0f;
                bool bRounded = false;
                bool valueRounded = false;
                // Vignette has the most ref slots in this method, fifteen. Mode and rounded follow
                // the same flag and value pattern as the other effects, with mode held as uint.
                action.GetVignetteParameter(ref bEnable, ref bMode, ref valueMode, ref bColor, ref valueColor, ref bCenter, ref valueCenter, ref bIntensity, ref valueIntensity, ref bSmoothness, ref valueSmoothness, ref bRoundness, ref valueRoundness, ref bRounded, ref valueRounded);
                ExecPostProcessVignette(postVolume, bEnable, bMode, valueMode, bColor, valueColor, bCenter, valueCenter, bIntensity, valueIntensity, bSmoothness, valueSmoothness, bRoundness, valueRoundness, bRounded, valueRounded);
            }
        }

        /// <summary>
        /// 同期送信情報登録
        /// </summary>
        /// <param name="postVolume">実行対象PostProcessVolume</param>
        /// <param name="sync">ギミック同期送信情報</param>
        /// <param name="action">ギミックアクション</param>
        /// <param name="isBroadCast">ブロードキャスト送信フラグ</param>
        private void SetSendData(IW_GimmickBase gimmic, PostProcessVolume postVolume, IW_GimmickSynchronize sync, IW_GimmickAction_PostProcess action, bool isBroadCast)
        {
            // The buffer length comes from the fixed per-type size for PostProcess, not from the
            // mask, so it is the same on every call. Sections for cleared bits are skipped, and
            // the bytes after the last written section keep the zero that a new byte array starts
            // with. The whole buffer, including that zero tail, goes to SendSynchronize tagged as
            // PostProcess, so every writer below must keep its offsets within this length.
            byte[] buffer = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.PostProcess)];

            // The single write cursor for the whole message. It is passed by ref into each Send
            // method, so every section starts where the previous one ended; no section records its
            // own offset or length.
            uint byteCounter = 0;

            // ギミックの有効状態を設定
            MrsGen.set_bool(buffer, byteCounter, true);
            // The first byte is always written as true, whatever the action's settings.
            byteCounter += 1;

            // 設定対象を設定
            MrsGen.set_u32(buffer, byteCounter, (uint)action.postProcessTarget);
            // The raw target mask is the only value in the message that records which effect
            // sections follow, so it must match the blocks written below bit for bit.
            byteCounter += 4;

            // ブレンド率を設定
            MrsGen.set_f32(buffer, byteCounter, action.weight);
            // Weight and priority are written as 32-bit floats. After them the header is 13 bytes
            // (1 + 4 + 4 + 4), so the first effect section always begins at offset 13.
            byteCounter += 4;

            // 優先度を設定
            MrsGen.set_f32(buffer, byteCounter, action.priority);
            byteCounter += 4;

            // Effect sections follow in a fixed order: ambient occlusion, auto exposure, bloom,
            // chromatic aberration, depth of field, grain, lens distortion, motion blur,
            // screen-space reflections, vignette. Nothing separates them, so a section's offset
            // depends on which earlier bits are set. With only Bloom set, its 46 bytes occupy
            // offsets 13 to 58; also setting AmbientOcclusion, whose section is 31 bytes, moves
            // Bloom's start to 44. Decoding this layout needs the same order and the same sizes.
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.AmbientOcclusion) != 0)
            {
                bool bEnable = false;
                bool bMode = false;
                uint valueMode = 0;
                bool bIntensity = false;
                float valueIntensity = 0f;
                bool bThicknessModifier = false;
                float valueThicknessModifier = 0f;
                bool bColor = false;
                Color valueColor = Color.black;
                bool bAmbientOnly = false;
                bool valueAmbientOnly = false;
                // Same getter call as in SetCallPostProcess, so a sent message carries the values
                // a local application would have used.
                action.GetAmbientOcculusion(ref bEnable, ref bMode, ref valueMode, ref bIntensity, ref valueIntensity, ref bThicknessModifier, ref valueThicknessModifier, ref bColor, ref valueColor, ref bAmbientOnly, ref valueAmbientOnly);
                // On this path the values are written into the buffer rather than applied;
                // SetSendData never passes postVolume on.
                SendAmbientOcclusion(gimmic, sync, ref byteCounter, buffer, bEnable, bMode, valueMode, bIntensity, valueIntensity, bThicknessModifier, valueThicknessModifier, bColor, valueColor, bAmbientOnly, valueAmbientOnly);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.AutoExposure) != 0)
            {
                bool bEnable = false;
                bool bFiltering = false;
                Vector2 valueFiltering = new Vector2();
                bool bMinimum = false;
                float valueMinimum = 0f;
                bool bMaximum = false;
                float valueMaximum = 0f;
                bool bExposureCompensation = false;
                float valueExposureCompensation = 0f;
                bool bType = false;
                uint valueType = 0;
                bool bSpeedUp = false;
                float valueSpeedUp = 0f;
                bool bSpeedDown = false;
                float valueSpeedDown = 0f;
                // With AmbientOcclusion set, this 40-byte section starts at 44; without it, it
                // starts at 13.
                action.GetAutoExposure(ref bEnable, ref bFiltering, ref valueFiltering, ref bMinimum, ref valueMinimum, ref bMaximum, ref valueMaximum, ref bExposureCompensation, ref valueExposureCompensation, ref bType, ref valueType, ref bSpeedUp, ref valueSpeedUp, ref bSpeedDown, ref valueSpeedDown);
                SendPostProcessAutoExposure(gimmic, sync, ref byteCounter, buffer, bEnable, bFiltering, valueFiltering, bMinimum, valueMinimum, bMaximum, valueMaximum, bExposureCompensation, valueExposureCompensation, bType, valueType, bSpeedUp, valueSpeedUp, bSpeedDown, valueSpeedDown);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.Bloom) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0f;
                bool bThreshold = false;
                float valueThreshold = 0f;
                bool bSoftKnee = false;
                float valueSoftKnee = 0f;
                bool bClamp = false;
                float valueClamp = 0f;
                bool bDiffusion = false;
                float valueDiffusion = 0f;
                bool bAnamorphicRatio = false;
                float valueAnamorphicRatio = 0f;
                bool bColor = false;
                Color valueColor = Color.white;
                bool bFastMode = false;
                bool valueFastMode = false;
                // Bloom's colour starts at white here too, so both paths see the same value for an
                // unassigned colour slot.
                action.GetBloomParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bThreshold, ref valueThreshold, ref bSoftKnee, ref valueSoftKnee, ref bClamp, ref valueClamp, ref bDiffusion, ref valueDiffusion, ref bAnamorphicRatio, ref valueAnamorphicRatio, ref bColor, ref valueColor, ref bFastMode, ref valueFastMode);
                SendPostProcessBloom(gimmic, sync, ref byteCounter, buffer, bEnable, bIntensity, valueIntensity, bThreshold, valueThreshold, bSoftKnee, valueSoftKnee, bClamp, valueClamp, bDiffusion, valueDiffusion, bAnamorphicRatio, valueAnamorphicRatio, bColor, valueColor, bFastMode, valueFastMode);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.ChromaticAberration) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0f;
                bool bFastMode = false;
                bool valueFastMode = false;
                action.GetChromaticAberrationParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bFastMode, ref valueFastMode);
                // An 8-byte section. Because the cursor is shared, dropping or adding a single
                // write in any earlier Send method shifts this and every later section.
                SendPostProcessChromaticAberration(gimmic, sync, ref byteCounter, buffer, bEnable, bIntensity, valueIntensity, bFastMode, valueFastMode);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.DepthOfField) != 0)
            {
                bool bEnable = false;
                bool bFocusDistance = false;
                float valueFocusDistance = 0f;
                bool bAperture = false;
                float valueAperture = 0f;
                bool bFocalLength = false;
                float valueFocalLength = 0f;
                bool bMaxBlurSize = false;
                uint valueMaxBlurSize = 0;
                action.GetDepthOfFieldParameter(ref bEnable, ref bFocusDistance, ref valueFocusDistance, ref bAperture, ref valueAperture, ref bFocalLength, ref valueFocalLength, ref bMaxBlurSize, ref valueMaxBlurSize);
                // A 21-byte section ending in a u32 for max blur size.
                SendPostProcessDepthOfField(gimmic, sync, ref byteCounter, buffer, bEnable, bFocusDistance, valueFocusDistance, bAperture, valueAperture, bFocalLength, valueFocalLength, bMaxBlurSize, valueMaxBlurSize);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.Grain) != 0)
            {
                bool bEnable = false;
                bool bColored = false;
                bool valueColored = false;
                bool bIntensity = false;
                float valueIntensity = 0f;
                bool bSize = false;
                float valueSize = 0f;
                bool bLuminanceContribution = false;
                float valueLuminanceContribution = 0f;
                action.GetGrainParameter(ref bEnable, ref bColored, ref valueColored, ref bIntensity, ref valueIntensity, ref bSize, ref valueSize, ref bLuminanceContribution, ref valueLuminanceContribution);
                // An 18-byte section whose colored pair takes two single bytes.
                SendPostProcessGrain(gimmic, sync, ref byteCounter, buffer, bEnable, bColored, valueColored, bIntensity, valueIntensity, bSize, valueSize, bLuminanceContribution, valueLuminanceContribution);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.LensDistortion) != 0)
            {
                bool bEnable = false;
                bool bIntensity = false;
                float valueIntensity = 0f;
                bool bX_Multiplier = false;
                float valueX_Multiplier = 0f;
                bool bY_Multiplier = false;
                float valueY_Multiplier = 0f;
                bool bCenter_X = false;
                float valueCenter_X = 0f;
                bool bCenter_Y = false;
                float valueCenter_Y = 0f;
                bool bScale = false;
                float valueScale = 0f;
                action.GetLensDistortionParameter(ref bEnable, ref bIntensity, ref valueIntensity, ref bX_Multiplier, ref valueX_Multiplier, ref bY_Multiplier, ref valueY_Multiplier, ref bCenter_X, ref valueCenter_X, ref bCenter_Y, ref valueCenter_Y, ref bScale, ref valueScale);
                // A 31-byte section of an enable byte plus five flag and f32 pairs.
                SendPostProcessLensDistortion(gimmic, sync, ref byteCounter, buffer, bEnable, bIntensity, valueIntensity, bX_Multiplier, valueX_Multiplier, bY_Multiplier, valueY_Multiplier, bCenter_X, valueCenter_X, bCenter_Y, valueCenter_Y, bScale, valueScale);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.MotionBlur) != 0)
            {
                bool bEnable = false;
                bool bShutterAngle = false;
                float valueShutterAngle = 0f;
                bool bSampleCount = false;
                int valueSampleCount = 0;
                action.GetMotionBlurParameter(ref bEnable, ref bShutterAngle, ref valueShutterAngle, ref bSampleCount, ref valueSampleCount);
                // An 11-byte section; the sample count goes out as a signed 32-bit value.
                SendPostProcessMotionBlur(gimmic, sync, ref byteCounter, buffer, bEnable, bShutterAngle, valueShutterAngle, bSampleCount, valueSampleCount);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.ScreenSpaceReflections) != 0)
            {
                bool bEnable = false;
                bool bPreset = false;
                uint valuePreset = 0;
                bool bMaximumMarchDistance = false;
                float valueMaximumMarchDistance = 0f;
                bool bDistanceFade = false;
                float valueDistanceFade = 0f;
                bool bVignette = false;
                float valueVignette = 0f;
                action.GetScreenSpaceReflectionPresetParameter(ref bEnable, ref bPreset, ref valuePreset, ref bMaximumMarchDistance, ref valueMaximumMarchDistance, ref bDistanceFade, ref valueDistanceFade, ref bVignette, ref valueVignette);
                // A 21-byte section; the preset goes out as u32 and the other three settings as
                // f32.
                SendScreenSpaceReflections(gimmic, sync, ref byteCounter, buffer, bEnable, bPreset, valuePreset, bMaximumMarchDistance, valueMaximumMarchDistance, bDistanceFade, valueDistanceFade, bVignette, valueVignette);
            }
            if (((int)action.postProcessTarget & (int)IW_GimmickActionConstant.PostProcessTarget.Vignette) != 0)
            {
                bool bEnable = false;
                bool bMode = false;
                uint valueMode = 0;
                bool bColor = false;
                Color valueColor = Color.black;
                bool bCenter = false;
                Vector2 valueCenter = Vector2.one * 0.5f;
                bool bIntensity = false;
                float valueIntensity = 0f;
                bool bSmoothness = false;
                float valueSmoothness = 0f;
                bool bRoundness = false;
                float valueRoundness = 0f;
                bool bRounded = false;
                bool valueRounded = false;
                action.GetVignetteParameter(ref bEnable, ref bMode, ref valueMode, ref bColor, ref valueColor, ref bCenter, ref valueCenter, ref bIntensity, ref valueIntensity, ref bSmoothness, ref valueSmoothness, ref bRoundness, ref valueRoundness, ref bRounded, ref valueRounded);
                // Vignette is the last section written, so SendSynchronize runs with the cursor
                // past every selected section.
                SendPostProcessVignette(gimmic, sync, ref byteCounter, buffer, bEnable, bMode, valueMode, bColor, valueColor, bCenter, valueCenter, bIntensity, valueIntensity, bSmoothness, valueSmoothness, bRoundness, valueRoundness, bRounded, valueRounded);
            }

            // 同期送信情報登録
            SendSynchronize(sync, IW_GimmickActionType.PostProcess, buffer, isBroadCast);
        }

        /// <summary>
        /// PostProcess実行
        /// </summary>
        /// <param name="postVolume">実行対象PostProcessVolume</param>
        /// <param name="sync">ギミック同期送信情報</param>
        /// <param name="action">ギミックアクション</param>
        public void OperatePostProcess(IW_GimmickBase gimmic, PostProcessVolume postVolume, IW_GimmickSynchronize sync, IW_GimmickAction_PostProcess action)
        {
            // A null volume stops both paths with a warning, so nothing is sent either, even
            // though the send path itself never uses the volume.
            if (postVolume == null)
            {
                Debug.LogWarning("OperatePostProcess : postVolume is null");
                return;
            }

            // When NeedCast holds, the action is only serialized and handed to SendSynchronize,
            // and this method does not apply it to postVolume. Otherwise it is applied to the
            // volume at once and no message is built. Broadcast is requested only when the
            // gimmick's CastType equals IW_CastType.Broadcast.
            if (NeedCast(gimmic))
            {
                // 送信必要
                SetSendData(gimmic, postVolume, sync, action, gimmic.CastType == IW_CastType.Broadcast);
            }
            else
            {
                // 送信不要
                SetCallPostProcess(gimmic, postVolume, sync, action);
            }
        }
        #endregion
        #region PostProcess各送信関数
        /// <summary>
        /// Writes the 31-byte ambient occlusion section. It holds the enable flag, a mode flag with
        /// a u32, intensity and thickness flags each with an f32, a colour flag with r, g and b,
        /// then the ambient-only flag and its bool. On entry byteCounter points at the first free
        /// byte; on return it points past the section, and SetSendData relies on that updated
        /// value.
        /// </summary>
        private void SendAmbientOcclusion(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer, bool bEnable, bool bMode, uint valueMode, bool bIntensity, float valueIntensity, bool bThicknessModifier, float valueThicknessModifier, bool bColor, Color valueColor, bool bAmbientOnly, bool valueAmbientOnly)
        {
            // Each bool write advances the cursor by 1 byte and each 32-bit write by 4; the
            // increments must match the writes, or every later field lands at the wrong offset.
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, bMode);
            byteCounter += 1;
            MrsGen.set_u32(buffer, byteCounter, valueMode);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bThicknessModifier);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueThicknessModifier);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bColor);
            byteCounter += 1;
            // Only the red, green and blue channels are written as three floats (12 bytes); the
            // colour's alpha is not part of the section.
            MrsGen.set_f32(buffer, byteCounter, valueColor.r);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.g);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.b);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bAmbientOnly);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, valueAmbientOnly);
            byteCounter += 1;
        }

        /// <summary>
        /// Writes the 40-byte auto exposure section. It holds the enable flag, a filtering flag
        /// with x and y floats (10 bytes so far), then six 5-byte flag and value pairs: minimum,
        /// maximum, exposure compensation, type as u32, speed up and speed down.
        /// </summary>
        private void SendPostProcessAutoExposure(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer, bool bEnable, bool bFiltering, Vector2 valueFiltering, bool bMinimum, float valueMinimum, bool bMaximum, float valueMaximum, bool bExposureCompensation, float valueExposureCompensation, bool bType, uint valueType, bool bSpeedUp, float valueSpeedUp, bool bSpeedDown, float valueSpeedDown)
        {
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, bFiltering);
            byteCounter += 1;
            // The filtering vector is split into two consecutive floats, x first, then y.
            MrsGen.set_f32(buffer, byteCounter, valueFiltering.x);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueFiltering.y);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bMinimum);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueMinimum);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bMaximum);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueMaximum);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bExposureCompensation);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueExposureCompensation);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bType);
            byteCounter += 1;
            MrsGen.set_u32(buffer, byteCounter, valueType);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bSpeedUp);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueSpeedUp);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bSpeedDown);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueSpeedDown);
            byteCounter += 4;
        }

        /// <summary>
        /// Writes the 46-byte bloom section. It holds the enable flag (1), six flag and f32 pairs
        /// (30), a colour flag with r, g and b (13), and a fast-mode flag with its bool (2): 1 + 30
        /// + 13 + 2 = 46.
        /// </summary>
        private void SendPostProcessBloom(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer, bool bEnable, bool bIntensity, float valueIntensity, bool bThreshold, float valueThreshold, bool bSoftKnee, float valueSoftKnee, bool bClamp, float valueClamp, bool bDiffusion, float valueDiffusion, bool bAnamorphicRatio, float valueAnamorphicRatio, bool bColor, Color valueColor, bool bFastMode, bool valueFastMode)
        {
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bThreshold);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueThreshold);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bSoftKnee);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueSoftKnee);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bClamp);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueClamp);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bDiffusion);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueDiffusion);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bAnamorphicRatio);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueAnamorphicRatio);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bColor);
            byteCounter += 1;
            // As in the ambient occlusion section, only three colour channels are written and
            // alpha is omitted.
            MrsGen.set_f32(buffer, byteCounter, valueColor.r);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.g);
            byteCounter += 4;
            MrsGen.set_f32(buffer, byteCounter, valueColor.b);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bFastMode);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, valueFastMode);
            byteCounter += 1;
        }

        /// <summary>
        /// Writes the 8-byte chromatic aberration section: enable (1), intensity flag and f32 (5),
        /// then the fast-mode flag and bool (2).
        /// </summary>
        private void SendPostProcessChromaticAberration(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer, bool bEnable, bool bIntensity, float valueIntensity, bool bFastMode, bool valueFastMode)
        {
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bFastMode);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, valueFastMode);
            byteCounter += 1;
        }

        /// <summary>
        /// Writes the 21-byte depth of field section. It holds the enable flag, three flag and f32
        /// pairs for focus distance, aperture and focal length, and a flag with a u32 for max blur
        /// size.
        /// </summary>
        private void SendPostProcessDepthOfField(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer, bool bEnable, bool bFocusDistance, float valueFocusDistance, bool bAperture, float valueAperture, bool bFocalLength, float valueFocalLength, bool bMaxBlurSize, uint valueMaxBlurSize)
        {
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, bFocusDistance);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueFocusDistance);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bAperture);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueAperture);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bFocalLength);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueFocalLength);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bMaxBlurSize);
            byteCounter += 1;
            MrsGen.set_u32(buffer, byteCounter, valueMaxBlurSize);
            byteCounter += 4;
        }

        /// <summary>
        /// Writes the 18-byte grain section. It holds the enable flag, the colored flag and bool
        /// (2), then flag and f32 pairs for intensity, size and luminance contribution (15).
        /// </summary>
        private void SendPostProcessGrain(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer, bool bEnable, bool bColored, bool valueColored, bool bIntensity, float valueIntensity, bool bSize, float valueSize, bool bLuminanceContribution, float valueLuminanceContribution)
        {
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, bColored);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, valueColored);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bSize);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueSize);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bLuminanceContribution);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueLuminanceContribution);
            byteCounter += 4;
        }

        /// <summary>
        /// Writes the 31-byte lens distortion section: the enable flag followed by five flag and
        /// f32 pairs, in the order intensity, x multiplier, y multiplier, centre x, centre y,
        /// scale.
        /// </summary>
        private void SendPostProcessLensDistortion(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer, bool bEnable, bool bIntensity, float valueIntensity, bool bX_Multiplier, float valueX_Multiplier, bool bY_Multiplier, float valueY_Multiplier, bool bCenter_X, float valueCenter_X, bool bCenter_Y, float valueCenter_Y, bool bScale, float valueScale)
        {
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, bIntensity);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueIntensity);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bX_Multiplier);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueX_Multiplier);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bY_Multiplier);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueY_Multiplier);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bCenter_X);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueCenter_X);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bCenter_Y);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueCenter_Y);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bScale);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueScale);
            byteCounter += 4;
        }

        /// <summary>
        /// Writes the 11-byte motion blur section: enable (1), shutter angle flag and f32 (5), then
        /// the sample count flag and value (5).
        /// </summary>
        private void SendPostProcessMotionBlur(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer, bool bEnable, bool bShutterAngle, float valueShutterAngle, bool bSampleCount, int valueSampleCount)
        {
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, bShutterAngle);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueShutterAngle);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bSampleCount);
            byteCounter += 1;
            // Sample count is written with set_i32, keeping it signed, unlike the u32 writes used
            // for modes, types and presets elsewhere.
            MrsGen.set_i32(buffer, byteCounter, valueSampleCount);
            byteCounter += 4;
        }

        /// <summary>
        /// Writes the 21-byte screen-space reflection section. It holds the enable flag, a preset
        /// flag with a u32, and flag and f32 pairs for maximum march distance, distance fade and
        /// vignette.
        /// </summary>
        private void SendScreenSpaceReflections(IW_GimmickBase gimmic, IW_GimmickSynchronize sync, ref uint byteCounter, byte[] buffer, bool bEnable, bool bPreset, uint valuePreset, bool bMaximumMarchDistance, float valueMaximumMarchDistance, bool bDistanceFade, float valueDistanceFade, bool bVignette, float valueVignette)
        {
            MrsGen.set_bool(buffer, byteCounter, bEnable);
            byteCounter += 1;
            MrsGen.set_bool(buffer, byteCounter, bPreset);
            byteCounter += 1;
            MrsGen.set_u32(buffer, byteCounter, valuePreset);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bMaximumMarchDistance);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueMaximumMarchDistance);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bDistanceFade);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueDistanceFade);
            byteCounter += 4;
            MrsGen.set_bool(buffer, byteCounter, bVignette);
            byteCounter += 1;
            MrsGen.set_f32(buffer, byteCounter, valueVignette);
            byteCounter += 4;
        }
        #endregion
    }
}
