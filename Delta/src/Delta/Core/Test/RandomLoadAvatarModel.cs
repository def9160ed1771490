namespace Delta.Core.Test
{
    /// <summary>
    /// 開発用: 指定されたアバターとしてランダムに生成するためのもの。
    /// IW_Bridge.GetDevelopRandomModelMaker が返す型で、生成の処理は未実装(今は誰も作らない)
    /// </summary>
    public class RandomLoadAvatarModel
    {
    }
}
