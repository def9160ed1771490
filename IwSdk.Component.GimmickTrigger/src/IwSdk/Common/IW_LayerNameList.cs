namespace IwSdk.Common
{
    /// <summary>
    /// Layer names the gimmick runtime uses; the client sets the name of its player layer.
    /// </summary>
    public static class IW_LayerNameList
    {
        //--------------------------------------------------------------
        public static string PlayerLayerName { get; private set; } = "Player";

        //--------------------------------------------------------------
        public static void SetPlayerLayerName(string name)
        {
            PlayerLayerName = name;
        }
    }
}
