using Delta.Core.Utility;

namespace Delta.Device
{
    /// <summary>
    /// カメラを操作するコントローラーのベース。端末ごとの移動の操作(MoveController)はこれを継承する
    /// </summary>
    public abstract class BaseCameraController : SingletonMonoBehaviour<MoveController>
    {
    }
}
