namespace Delta.Utility {
    /// <summary>
    /// デバッグ用コマンド関係
    /// </summary>
    public class DefineSymbolManager {
    }
}
