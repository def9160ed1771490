namespace Delta.Ui.Common
{
    /// <summary>
    /// 背景の当たり判定。ポインタを受け止めるだけで、押しても何もしない
    /// </summary>
    public class UiColliderBackGround : UiColliderBase
    {
    }
}
