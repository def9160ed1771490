/*
 * Moves a Slider by the pointer's horizontal drag, scaled to the slider's width.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// Slider の当たり判定。VR のポインタでつかんで動かした量だけ値を動かす
    /// </summary>
    [RequireComponent(typeof(Slider))]
    public class UiColliderSlider : UiColliderBase
    {
        /// <summary>
        /// ポインタの横の移動量(スライダーのローカル座標)の分だけ値を動かす。
        /// スライダーの幅を動かすと最小から最大まで動く
        /// </summary>
        public void Scroll(Vector3 delta)
        {
            Slider slider = GetComponent<Slider>();
            RectTransform rect = slider.GetComponent<RectTransform>();
            float width = rect ? rect.rect.width : 0f;
            // Nothing moves when the slider is not interactable or has no width.
            if (!slider.interactable || width <= 0f)
            {
                return;
            }
            // Example: width 400, range 0 to 1, a drag of 100 adds 0.25; Slider keeps the value
            // within its range.
            slider.value += delta.x / width * (slider.maxValue - slider.minValue);
        }
    }
}
