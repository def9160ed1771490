/*
 * Marks a scroll view for the pointer and carries its scroll direction, whose only value is
 * vertical.
 */
namespace Delta.Ui.Common
{
    /// <summary>
    /// VR のポインタでスクロールするスクロールビューの当たり判定
    /// </summary>
    public class UiColliderScrollView : UiColliderBase
    {
        /// <summary>スクロールの向き</summary>
        public enum State
        {
            ScrollViewVertical,
        }

        /// <summary>スクロールの向き</summary>
        public State ScrollState { get; set; }
    }
}
