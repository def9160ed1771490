/*
 * A MonoBehaviour that, after Setup chooses a transition type, walks the game menu's ticket screen
 * forward over several frames. Each Update polls readiness flags on the menu's MenuTicket and
 * moves a two-step phase along. The first step waits for the ticket list, then selects a ticket by
 * code, and for the parallel-area case also an area. The second step waits for the next list to
 * finish, may run the success callback, and then destroys this component. Without a Setup call the
 * type stays Invalid and Update does nothing.
 */
using UnityEngine;
using Delta.Avatar;
using Delta.Ui.GameMenu;
using Delta.Core.Utility;
using Delta.Ui.World;
using Delta.Ui.Common;
using Delta.Core;
using Delta.Network.RealTime;

public class AutoTransition : MonoBehaviour
{
    /// <summary>
    /// 自動遷移の内容
    /// </summary>
    public enum TransitionType
    {
        AgeLimitCancel = 0,             // 年齢制限入場キャンセル時に遷移するもの
        ParallelAreaFailedEnter = 1,    // パラレルエリア制限時、ディープリンク入室失敗時に遷移するもの

        Invalid = -1
    }
    /// <summary>
    /// Invalid by default, so Update ignores every frame until Setup assigns a real type.
    /// </summary>
    private TransitionType type = TransitionType.Invalid;

    /// <summary>
    /// プレイヤーメニューの遷移フェーズ
    /// </summary>
    private enum MenuTransition
    {
        TransitioningTicket = 0,    // チケット画面に遷移中
        EndInitTicket = 1,          // チケット画面に遷移し、処理終了

        Invalid = -1
    }
    /// <summary>
    /// Tracks which of the two waits is in progress; Invalid means there is nothing left to do.
    /// </summary>
    private MenuTransition phase = MenuTransition.Invalid;

    // コールバック
    private System.Action successCallback;

    /// <summary>
    /// 遷移コンポーネントをセットアップ
    /// </summary>
    /// <param name="transitionType">遷移内容</param>
    /// <param name="action">成功時のコールバック関数（オプション）</param>
    public void Setup(TransitionType transitionType, System.Action action = null)
    {
        type = transitionType;

        successCallback = action;

        // Both known types begin at the first wait. Any other value, such as Invalid, leaves the
        // phase as it was. Calling Setup again restarts the sequence from the ticket step.
        switch (type)
        {
            case TransitionType.AgeLimitCancel:
                phase = MenuTransition.TransitioningTicket;
                break;
            case TransitionType.ParallelAreaFailedEnter:
                phase = MenuTransition.TransitioningTicket;
                break;
        }
    }

    /// <summary>
    /// Unity更新関数
    /// </summary>
    private void Update()
    {
        // Types with no case here, including Invalid, make Update a no-op.
        switch (type)
        {
            case TransitionType.AgeLimitCancel: UpdateAgeLimitCancel(); break;
            case TransitionType.ParallelAreaFailedEnter: UpdateParallelAreaFailedEnter(); break;
        }
    }

    /// <summary>
    /// 年齢制限入場キャンセル時に遷移する場合のメイン処理更新関数
    /// </summary>
    private void UpdateAgeLimitCancel()
    {
        // Read again on every frame, so the menu and its ticket instance must exist for as long as
        // this component is alive.
        MenuTicket ticket = MainMenu.Instance.GameMenu.menuTicketIns;

        switch (phase)
        {
            case MenuTransition.TransitioningTicket:
                {
                    // チケットリスト処理が終了するまで何もしない
                    if (!ticket.isEndInitTicketList_) { break; }

                    // チケット一覧の処理がすべて完了
                    NodeTicketGridScrollData gridTicketTarget = ticket.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(UserInfoManager.Instance.eventTicketInfo.eventId);
                    // The target ticket is looked up from the event id held in UserInfoManager's
                    // eventTicketInfo, and its id is narrowed to int for the click handler. The
                    // lookup result is used without a null check.
                    ticket.OnClickNodeTicket((int)gridTicketTarget.id, gridTicketTarget);

                    // モード遷移
                    phase = MenuTransition.EndInitTicket;
                }
                break;
            // In this path the success callback is never invoked, even when Setup was given one.
            case MenuTransition.EndInitTicket:
                {
                    // エリアリストが終了するまで何もしない
                    if (!ticket.isEndInitAreaList_) { break; }

                    // コンポーネント削除
                    Destroy(gameObject.GetComponent<AutoTransition>());

                    // 処理終了
                    phase = MenuTransition.Invalid;
                }
                break;
        }
    }

    /// <summary>
    /// パラレルエリア制限時、ディープリンク入室失敗時に遷移する場合の処理更新関数
    /// </summary>
    private void UpdateParallelAreaFailedEnter()
    {
        // The lookups below run on every frame, including frames spent waiting. The deep-link data
        // must therefore be available from the first Update onward.
        MenuTicket ticket = MainMenu.Instance.GameMenu.menuTicketIns;

        // 指定の部屋情報データ取得
        Delta.Network.Container.DirectLinkAllowResourceData directLinkAllowResourceData = UniversalDeepLinkManager.Instance.GetDirectLinkAllowEventData;

        // 遷移先
        NodeTicketGridScrollData gridScrollTicket = ticket.ticketContentInfo.gridScroll.GetTargetNodeTicketGridScrollData(directLinkAllowResourceData.eventId);
        // The area is located by the deep link's room uuid in the area grid, and the ticket by its
        // event id in the ticket grid.
        NodeAreaGridScrollData gridScrollArea = ticket.areaContentInfo.gridScroll.GetTargetNodeAreaGridScrollData(directLinkAllowResourceData.roomUuid);

        switch (phase)
        {
            case MenuTransition.TransitioningTicket:
                {
                    // チケットリストが終了するまで何もしない
                    if (!ticket.isEndInitTicketList_) { break; }

                    // チケット一覧の処理がすべて完了
                    ticket.OnClickNodeTicket((int)gridScrollTicket.id, gridScrollTicket);
                    // The area click is passed the ticket's id together with the area data, not an
                    // id taken from the area.
                    ticket.OnClickNodeArea((int)gridScrollTicket.id, gridScrollArea);


                    // モード遷移
                    phase = MenuTransition.EndInitTicket;
                }
                break;
            // This waits for the parallel-area list rather than the area list used by the
            // age-limit path.
            case MenuTransition.EndInitTicket:
                {
                    // パラレルエリアリスト終了を待つ
                    if (!ticket.isEndInitParallelList_) { break; }

                    // コールバック関数を呼び出し、入室処理を呼び出させる
                    successCallback?.Invoke();

                    // コンポーネント削除
                    Destroy(gameObject.GetComponent<AutoTransition>());

                    // 処理終了
                    phase = MenuTransition.Invalid;
                }
                break;
        }
    }
}
