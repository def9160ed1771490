/*
 * Four popup states, numbered 0 to 3 from None through NotStaff.
 */
namespace Delta.Ui.Common.Intercom
{
	/// <summary>
	/// インターホンのポップアップ状態
	/// </summary>
	public enum USER_POPUP_STATE
	{
		None,
		WaitStaff,
		ChangeStaff,
		NotStaff
	}
}
