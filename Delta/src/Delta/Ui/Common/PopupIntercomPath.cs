/*
 * Transform.Find paths, relative to the popup frame object, that the popup classes use to reach
 * their child UI elements.
 */
namespace Delta.Ui.Common
{
	// 子オブジェクト参照文字列
	public class PopupIntercomPath
	{
		public const string FrameObj = "BG/Frame";
		public const string TitleText = "TitleBar/title";
		public const string BodyObj = "Body";
		public const string ButtonText = "ButtonObj/Text";
		public const string ButtonObj = "ButtonObj";
		public const string TimeCountText = "TimeCount";
		public const string BodyTop = "BodyTop";
		public const string ButtonTop = "ButtonTop";
	}
}
