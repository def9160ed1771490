/*
 * Keeps one persistent object that holds a full-screen input blocker for each LayerId, each on its
 * own overlay canvas at that layer's sorting order. CreateBlockers builds them lazily, from Awake
 * or from whichever public call comes first. They stay inactive until Open tints one and activates
 * it; Close and CloseAll only deactivate. Each blocker has a GraphicRaycaster and a stretched
 * Image, so an open one catches UI pointer input aimed at anything drawn below its sorting order.
 */
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// 画面全体を覆って入力を止める板。前面(Front)と背面(Back)の 2 枚があり、それぞれ開閉する
    /// </summary>
    public class ClickBlocker : SingletonMonoBehaviour<ClickBlocker>
    {
        /// <summary>
        /// 板の層
        /// </summary>
        public enum LayerId
        {
            /// <summary>
            /// The enum values double as indices into sortingOrders and blockers, so their order
            /// must match those arrays: Back draws at 100 and Front at 1000.
            /// </summary>
            Back,
            Front,
        }

        /// <summary>層ごとの描画順(Front はポップアップより前)</summary>
        private static readonly int[] sortingOrders = { 100, 1000 };

        /// <summary>Open で色を渡さないときの不透明度</summary>
        private const float defaultAlpha = 0.5f;

        /// <summary>
        /// Indexed by (int)LayerId; it stays null until CreateBlockers runs.
        /// </summary>
        private Image[] blockers;

        /// <summary>
        /// 板を作り、シーンを読み込んでも残るようにする
        /// </summary>
        public static void Setup()
        {
            DontDestroyOnLoad(Instance.gameObject);
        }

        protected override void Awake()
        {
            base.Awake();
            CreateBlockers();
        }

        private void CreateBlockers()
        {
            // The guard makes the repeated calls from Open, Close and CloseAll cheap, and it stops
            // the blockers from being built twice when both Awake and a public call run.
            if (blockers != null)
            {
                return;
            }
            blockers = new Image[sortingOrders.Length];
            for (int i = 0; i < blockers.Length; i++)
            {
                // Each child is named after its layer, for example "Front" for index 1.
                var obj = new GameObject(((LayerId)i).ToString(), typeof(RectTransform));
                obj.transform.SetParent(transform, false);
                var canvas = obj.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = sortingOrders[i];
                obj.AddComponent<GraphicRaycaster>();

                // Anchors from 0 to 1 with zero offsets stretch the rect over the whole overlay
                // canvas, which is the full screen.
                var rect = obj.GetComponent<RectTransform>();
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;

                blockers[i] = obj.AddComponent<Image>();
                // Blockers start closed.
                obj.SetActive(false);
            }
        }

        /// <summary>
        /// 黒い板を alpha の不透明度で開く
        /// </summary>
        public void Open(LayerId layer, float alpha = defaultAlpha)
        {
            Open(layer, new Color(0f, 0f, 0f, alpha));
        }

        /// <summary>
        /// 板を color で開く
        /// </summary>
        public void Open(LayerId layer, Color color)
        {
            CreateBlockers();
            // A LayerId cast from an int outside 0..1 throws IndexOutOfRangeException here.
            Image blocker = blockers[(int)layer];
            blocker.color = color;
            blocker.gameObject.SetActive(true);
        }

        /// <summary>
        /// 板を閉じる
        /// </summary>
        public void Close(LayerId layer)
        {
            CreateBlockers();
            blockers[(int)layer].gameObject.SetActive(false);
        }

        /// <summary>
        /// すべての板を閉じる
        /// </summary>
        public void CloseAll()
        {
            CreateBlockers();
            foreach (Image blocker in blockers)
            {
                blocker.gameObject.SetActive(false);
            }
        }
    }
}
