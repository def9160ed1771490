/*
 * Holds constants for gimmick actions: a flags enum naming, one bit each, the post-process effects
 * a single action can change, so any set of effects fits in one value.
 */
namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Constants of the gimmick actions.
    /// </summary>
    public static class IW_GimmickActionConstant
    {
        //--------------------------------------------------------------
        // ポストプロセスアクションが変える効果（ビット）。同期データもこの順に並ぶ
        [System.Flags]
        public enum PostProcessTarget
        {
            /// <summary>
            /// Zero means no bits are set, so the action changes no effect.
            /// </summary>
            None = 0,
            AmbientOcclusion = 1 << 0,
            AutoExposure = 1 << 1,
            Bloom = 1 << 2,
            ChromaticAberration = 1 << 3,
            DepthOfField = 1 << 4,
            Grain = 1 << 5,
            LensDistortion = 1 << 6,
            MotionBlur = 1 << 7,
            ScreenSpaceReflections = 1 << 8,
            Vignette = 1 << 9,
        }
    }
}
