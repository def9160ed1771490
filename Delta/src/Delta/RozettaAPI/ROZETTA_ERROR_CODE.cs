namespace Delta.RozettaAPI
{
    /// <summary>
    /// 翻訳APIが失敗時に返すエラーコード(FailureData.code)
    /// </summary>
    public enum ROZETTA_ERROR_CODE
    {
        // このキーでは使えない(次のキーで挑戦する)
        ROZETTA_ERROR_40401 = 40401,
    }
}
