/*
 * Internal event status codes, with Before at -1 and the rest counting up from 0.
 */
namespace Delta.Ui.GameMenu
{
	internal enum EventStatus
	{
		Before = -1,
		Applying,
		UnderReview,
		Remand,
		Open,
		Stopping,
		ApplySuspension,
		ExaminationSuspension,
		RemandStopped
	}
}
