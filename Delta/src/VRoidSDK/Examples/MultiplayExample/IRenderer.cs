namespace VRoidSDK.Examples.MultiplayExample
{
	/// <summary>
	/// The view a controller hands back after a response. This program draws no SDK view, so the
	/// controllers pass none (null) and callers ignore it.
	/// </summary>
	public interface IRenderer
	{
	}
}
