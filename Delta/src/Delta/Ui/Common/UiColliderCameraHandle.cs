namespace Delta.Ui.Common
{
    /// <summary>
    /// カメラの UI の取っ手(つかんでいる手はカメラを持っているとみなす)
    /// </summary>
    public class UiColliderCameraHandle : UiColliderHandle
    {
    }
}
