/*
 * A UiColliderButton variant that requires a Button and adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Delta.Ui.Common
{
	[RequireComponent(typeof(Button))]
	public class UiColliderTutrial : UiColliderButton
	{
	}
}
