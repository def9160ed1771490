/*
 * Opens product pages in the full-screen web view for EC gimmicks, throttling each gimmick
 * separately. Open times are kept per gimmick object and cleared on world join.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using Delta.Webview;
using UnityEngine;

namespace Delta.ShopifyEC
{
    /// <summary>
    /// 決済(EC)ギミックから商品ページを開く。
    /// 同じギミックから続けて届いた要求は待ち時間の間は送らない
    /// </summary>
    public class ShopifyECManager : SingletonMonoBehaviour<ShopifyECManager>
    {
        /// <summary>
        /// 同じギミックからの要求を受け付けない時間(秒)
        /// </summary>
        [SerializeField] private float coolTime = 3.0f;

        /// <summary>
        /// ギミックごとの最後に開いた時刻
        /// </summary>
        private readonly Dictionary<GameObject, float> lastOpenTime_ = new Dictionary<GameObject, float>();

        /// <summary>
        /// ワールド入室時に受付の記録を消す
        /// </summary>
        public void WorldJoinSetUp()
        {
            lastOpenTime_.Clear();
        }

        /// <summary>
        /// 待ち時間を過ぎていれば商品ページを開く
        /// </summary>
        public void CoolShopifyECGimmick(GameObject gimmick, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            // Real time is used so the wait is not affected by Time.timeScale.
            float now = Time.realtimeSinceStartup;
            float last;
            // With coolTime 3, a gimmick opened at 10.0 is refused at 12.5 and allowed at 13.0. A
            // refused request does not reset the time, and a null gimmick is never throttled.
            if (gimmick != null && lastOpenTime_.TryGetValue(gimmick, out last) && now - last < coolTime)
            {
                return;
            }
            if (gimmick != null)
            {
                lastOpenTime_[gimmick] = now;
            }

            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(url);
        }
    }
}
