/*
 * Drives a labelled slider row whose value comes from a getter. Initialize reads the getter and
 * wires the minus and plus buttons to step the value by changeAmount on both tap and long press.
 * It wires the reset button to the first value read, and shows the value as a whole-number
 * percentage. Redraw reads the getter again.
 */
#pragma warning disable 0219, 0414

using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;

namespace Delta.Avatar.Default
{
	public class DefaultAvatarUiSlider : DefaultAvatarUiBase
	{
		public delegate void OnValueChanged(float value);

		private Func<float> sliderValueGetter_ = null;

		private float initValue = 0f;

		[SerializeField] private Text labelText = null;
		[SerializeField] private Text valueText = null;
		[SerializeField] private Slider slider = null;

		// 初期値に
		[SerializeField] private UiColliderCallbacker initBtnCol = null;
		// 操作を減算に
		[SerializeField] private UiColliderCallbackerWithRepeat minusBtnCol = null;
		// 操作を加算に
		[SerializeField] private UiColliderCallbackerWithRepeat plusBtnCol = null;


		public void Initialize(string label, Func<float> getter, float changeAmount = 0.01f, float min = 0f, float max = 1f)
		{
			sliderValueGetter_ = getter;
			// This local holds the raw getter value; the field of the same name gets the clamped
			// result at the end.
			float initValue = sliderValueGetter_();

			if (labelText != null && string.IsNullOrEmpty(label) == false)
			{
				labelText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText(label);
			}

			if (initBtnCol != null)
			{
				initBtnCol.Initialize();
			}
			if (minusBtnCol != null)
			{
				minusBtnCol.Initialize();
			}
			if (plusBtnCol != null)
			{
				plusBtnCol.Initialize();
			}

			minusBtnCol.Callback = () => { SetValue(slider.value - changeAmount, min, max); };
			minusBtnCol.onLongPress = () => { SetValue(slider.value - changeAmount, min, max); };
			plusBtnCol.Callback = () => { SetValue(slider.value + changeAmount, min, max); };
			plusBtnCol.onLongPress = () => { SetValue(slider.value + changeAmount, min, max); };
			initBtnCol.Callback = () => { SetValue(this.initValue, min, max); };
			// The text shows the value times 100 with no decimals, so 0.256 shows as "26".
			slider.onValueChanged.AddListener((float a) => { valueText.text = (slider.value * 100).ToString("f0"); });
			// Resetting to 0 makes the following assignment a change whenever the start value is
			// not 0, which fires the listener that fills in the text.
			slider.value = 0f;

			// The field keeps the clamped value, so a getter result of 1.2 with max 1 stores 1,
			// and the reset button returns to 1.
			this.initValue = SetValue(initValue, min, max);
		}

		/// <summary>
		/// Returns the slider's value after clamping, so callers get the value that was actually
		/// applied.
		/// </summary>
		public float SetValue(float value, float min = 0f, float max = 1f)
		{
			slider.value = Mathf.Clamp(value, min, max);
			return slider.value;
		}

		public void SetOnValueChangedEvent(OnValueChanged callback)
		{
			// A null callback leaves the current listeners in place. Otherwise every listener is
			// removed, including the one that updates the value text.
			if (callback != null)
			{
				slider?.onValueChanged.RemoveAllListeners();
				slider?.onValueChanged.AddListener(callback.Invoke);
			}
		}

		public override void Redraw()
		{
			base.Redraw();
			// The getter's value is clamped to 0..1 here, whatever min and max were given to
			// Initialize.
			SetValue(sliderValueGetter_(), 0, 1f);
		}
	}
}
