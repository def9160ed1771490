namespace IwSdk.Component
{
    /// <summary>
    /// What the fixed camera areas ask of the scene camera bank: which fixed camera (by bank id,
    /// 0 for none) the avatar's area selects.
    /// </summary>
    public interface ISceneCameraBank
    {
        void EnteringFixedCameraArea(int id);
    }
}
