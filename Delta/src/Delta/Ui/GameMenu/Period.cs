/*
 * Three internal period scopes, numbered 0 to 2 in declared order.
 */
namespace Delta.Ui.GameMenu
{
	internal enum Period
	{
		LIMITED,
		ONLYPERIOD,
		ALL
	}
}
