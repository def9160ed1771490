namespace IwSdk.Common
{
    /// <summary>
    /// 非同期の処理に渡して、終わったときのコールバックでそのまま受け取る呼び出し側の情報のベース
    /// </summary>
    public class CallbackContext
    {
    }
}
