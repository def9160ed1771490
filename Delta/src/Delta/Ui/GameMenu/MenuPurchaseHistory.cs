/*
 * Keeps a list of booth items for a purchase history menu and lets the user hold the selected one
 * as a book gimmick. In the Pike project, Initialize fills an empty list from /booth/item/list for
 * the ticket's event, then binds the view and closes the menu. AddItem appends an item bought in
 * the current world with an empty image id; GetAllItemsInfo registers each such item through
 * /booth/item/add, one request at a time, stores the returned image id and refreshes the view.
 * selectItem holds a SortNo, matched against the entries to pick the book image.
 */
using System.Collections;
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Network.Container;
using UnityEngine;
using Delta.Avatar;
using Delta.Network.WebRequest;
using UnityEngine.UI;
using Delta.Device;
using Delta.VtClient.Gimmick;


namespace Delta.Ui.GameMenu {
    public class MenuPurchaseHistory : MenuBase
    {
        /// <summary>
        /// Overwritten by each Initialize, so it refers to the menu initialized most recently.
        /// </summary>
        public static MenuPurchaseHistory instance = null;

        /// <summary>
        /// SortNo of the chosen item, -1 when nothing is chosen.
        /// </summary>
        public int selectItem { get; set; } = -1;
        /// <summary>
        /// Linear search for the first entry whose SortNo equals selectItem; returns an empty
        /// string when none matches, e.g. selectItem -1 with no entry numbered -1.
        /// </summary>
        public string selectImage
        {
            get
            {
                foreach(var item in list)
                {
                    if(item.mMaster.SortNo == selectItem)
                    {
                        return item.mMaster.item_image_id;
                    }
                }
                return string.Empty;
            }
        }

        public bool isAdultSelectItem { get; set; }

        /// <summary>
        /// Second pair of selection values, reset together with the live pair only in
        /// ClearSelectItem.
        /// </summary>
        public int selectItemKeep { get; set; } = -1;
        public bool isAdultSelectItemKeep { get; set; } = false;

        public void ClearSelectItem()
        {
            selectItem = -1;
            isAdultSelectItem = false;
            selectItemKeep = -1;
            isAdultSelectItemKeep = false;
        }

        /// <summary>
        /// Emptying the list lets the next Pike Initialize fetch again and lets AddItem number
        /// SortNo from 0.
        /// </summary>
        public void ClearItems()
        {
            list.Clear();
        }

        List<PurchaseHistoryScrollData> list = new List<PurchaseHistoryScrollData>();
        [SerializeField] private PurchaseHistoryScrollView mView;
        [SerializeField] private Animator popupAnimator;

        public override void Initialize(string option = null)
        {
            instance = this;

            if(AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                // Fetches only into an empty list, so entries already present are kept, and only
                // with ticket info, because the event ID comes from it.
                if(list.Count == 0 && SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo != null)
                {
                    BaseRequestData data = new BaseRequestData();
                    data.AddField("event_id", SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId.ToString());
                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                            "/booth/item/list",
                            WebRequestManager.ReceiveType.Json,
                            data,
                            () =>
                            {
                                // The reply is read from WebRequestManager.JsonText; the
                                // null-conditional checks leave the list unchanged when the body
                                // or its items are missing.
                                var items = BoothItemListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                if(items?.__dat?.items != null)
                                {
                                    foreach(var item in items.__dat.items)
                                    {
                                        PurchaseHistoryData phd = new PurchaseHistoryData();
                                        phd.ID = item.item_id;
                                        phd.SortNo = item.sort_no;
                                        // Any non-zero is_adult counts as adult.
                                        phd.Adult = item.is_adult == 0 ? false : true;
                                        phd.item_image_id = item.item_image_id;
                                        list.Add(new PurchaseHistoryScrollData(phd));
                                    }
                                }
                                // Rebinds the view so the items added here are shown even if
                                // PurchaseHistoryList bound it earlier.
                                mView.Initialize(list, -1, PurchaseHistoryScrollView.SpecifiedPositionType.FIT);
                            },
                            (ret, err) =>
                            {
                                Debug.LogError(err.errMsg);
                            });
                }
            }


            // Binds the view and click handler, then closes, so Initialize leaves the menu closed.
            PurchaseHistoryList();
        }

        public override void Open()
        {
            base.Open();

            // Highlights the remembered selection each time the menu opens.
            mView.ItemActiveSelect(selectItem);
        }

        public override void Close()
        {
            ScrollReset(mView.transform);

            // StartCoroutine cannot run on an inactive GameObject, so an already hidden menu is
            // not closed again.
            if (this.gameObject.activeSelf)
            {
                StartCoroutine(CloseAsync());
            }
        }

        private IEnumerator CloseAsync()
        {
            if (popupAnimator != null)
            {
                popupAnimator.Play("MenuWindow_PopUp_Close");
                // 再生が終わるまで待機
                do
                {
                    yield return null;
                } while (popupAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
            }

            base.Close();

            yield return null;
        }


        void OnIconClick(PurchaseHistoryScrollData data)
        {
            var emote = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager;
            // Ignored while any emote, emote wait, item-get or reading loop is playing, so a book
            // is not added over a running animation.
            if (emote.animationManager.IsCurrentState(AnimationManager.AnimationType.Emote) ||
                emote.animationManager.IsCurrentState(AnimationManager.AnimationType.LoopEmote) ||
                emote.animationManager.IsCurrentState(AnimationManager.AnimationType.EmoteWait) ||
                emote.animationManager.IsCurrentState(AnimationManager.AnimationType.loop_get1) ||
                emote.animationManager.IsCurrentState(AnimationManager.AnimationType.loop_get2) ||
                emote.animationManager.IsCurrentState(AnimationManager.AnimationType.loop_read)
                )
            {
                return;
            }

            // Hand parameter is true when an item is selected and false when selectItem is -1.
            SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(SingletonMonoBehaviour<MoveManager>.Instance.HandParam, selectItem != -1);
            var bbif = IW_BridgeGimmick.instance;
            // Any existing book is removed first; a new one is created only for a selection, using
            // the image id from selectImage.
            bbif.DestroyPikeBook();
            if (selectItem != -1)
            {
                bbif.CallDynamicGimmick_PikeBook(selectImage);
            }
        }


        private void PurchaseHistoryList()
        {
            mView.Initialize(list, -1, PurchaseHistoryScrollView.SpecifiedPositionType.FIT);
            mView.OnIconClickFunc = OnIconClick;
            Close();
        }

        public void AddItem(int itemId)
        {
            // A duplicate item ID is only logged and not added.
            foreach(var aitem in list)
            {
                if(aitem.mMaster.ID == itemId)
                {
                    Debug.Log("既に持ってます");
                    return;
                }
            }
            var data = new PurchaseHistoryData();
            data.ID = itemId;
            // SortNo is the list size before adding, e.g. with two entries the new one gets 2.
            data.SortNo = list.Count;
            var world = global::IwSdk.Component.Gimmick.World.IW_World.GetWorld();
            // Adult flag comes from the current world's AdultOnlyEvent attribute.
            data.Adult = world.GetAttributeFlag(global::IwSdk.Common.Constant.IW_WorldAttributeFlag.AdultOnlyEvent);
            // An empty image id marks the item for GetAllItemsInfo to register.
            data.item_image_id = string.Empty;
            // Records the gimmick being watched now, sent later as gimmick_name.
            data.gimmick = SingletonMonoBehaviour<ShareContent.ShareContentManager>.Instance.curWatchGimmickName;
            list.Add(new PurchaseHistoryScrollData(data));
        }

        /// <summary>
        /// Walks the list in order and posts /booth/item/add with event, room, item, sort, adult
        /// and gimmick fields for each entry whose image id is empty, waiting until a callback
        /// clears execute, so only one request is in flight. Entries that already have an image id
        /// are skipped; the view is rebuilt after the loop.
        /// </summary>
        public IEnumerator GetAllItemsInfo()
        {
            for (int i = 0; i < list.Count; i++)
            {
                var d = list[i].mMaster;
                if(d.item_image_id == string.Empty)
                {
                    var data = new BaseRequestData();
                    data.AddField("event_id", SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo.eventId.ToString());
                    data.AddField("room_id", SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomId.ToString());
                    data.AddField("item_id", d.ID.ToString());
                    data.AddField("sort_no", d.SortNo.ToString());
                    data.AddField("is_adult", d.Adult ? 1 : 0);
                    data.AddField("gimmick_name", d.gimmick);
                    bool execute = true;
                    Debug.Log("data("+i.ToString()+").id="+d.ID.ToString()+"gimmick="+d.gimmick);
                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                                "/booth/item/add",
                                WebRequestManager.ReceiveType.Json,
                                data,
                                () =>
                                {
                                    var item = BoothItemAddContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                    if(item?.__dat != null)
                                    {
                                        // The loop waits on execute, so i still refers to the
                                        // entry this request was made for.
                                        list[i].mMaster.item_image_id = item.__dat.item_image_id;
                                    }
                                    execute = false;
                                    Debug.Log("item_image_id("+i.ToString()+")="+item?.__dat?.item_image_id);
                                },
                                (ret, err) =>
                                {
                                    Debug.LogError(err.errMsg);
                                    // Errors also clear execute, so a failed request leaves that
                                    // entry's image id empty and the loop moves on.
                                    execute = false;
                                });
                    while (execute)
                    {
                        yield return null;
                    }
                }
            }            

            mView.Initialize(list, -1, PurchaseHistoryScrollView.SpecifiedPositionType.FIT);
        }

        /// <summary>
        /// Clears the live selection and the view highlight but not the Keep pair.
        /// </summary>
        public void NoneItemSet() {
            selectItem = -1;
            isAdultSelectItem = false;
            mView.ItemActiveReset();
        }

        public void ItemActiveSelect(int id)
        {
            mView.ItemActiveSelect(id);
        }
    }
}
