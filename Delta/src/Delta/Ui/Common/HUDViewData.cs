/*
 * A ScriptableObject asset that holds a list of HUD modes, each with one visibility flag per HUD
 * element. Load reads the asset from its Resources path. A new HUDMode starts with every element
 * from Move to VariableBtns visible. Each element's entry is keyed by the enum's name string, not
 * by its numeric value.
 */
using UnityEngine;
using System;

namespace Delta.Ui.Common
{
    [CreateAssetMenu(fileName = "HUDViewData", menuName = "ScriptableObject/HUDViewData", order =1)]
    public class HUDViewData : ScriptableObject
    {
        [System.Serializable]
        public class ViewSetting
        {
            /// <summary>
            /// The value comes from the enum's ToString(), so saved assets keep the name they were
            /// created with even if the enum later changes.
            /// </summary>
            [HideInInspector]  //inspector中心にするので表示外
            public string ViewTypeName;  //enum名

            public bool viewFlg;

            public ViewSetting(HUDViewType type)
            {
                viewFlg = true;
                ViewTypeName = type.ToString();
            }
        }

        public enum HUDViewType
        {
            MyInfo,
            Move,
            Option,
            Voice,
            Emote,
            TextChat,
            Attraction,
            News,
            Hot,
            Quest,
            Map,
            VariableBtns,
            /// <summary>
            /// MAX gets no ViewSetting in the default HUDMode array.
            /// </summary>
            MAX,
        }


        /// <summary>
        /// A new asset starts with a single mode named DefaultSetting; values saved in the asset
        /// replace this default when Unity deserializes it.
        /// </summary>
        [SerializeField]
        private HUDMode[] hudModes = new HUDMode[]
        {
            new HUDMode("DefaultSetting"),
        };

        public HUDMode[] HUDModes
        {
            get { return hudModes; }
        }

        public static HUDViewData Load()
        {
            // Resources.Load returns null when no HUDViewData asset exists at this path under a
            // Resources folder.
            return Resources.Load<HUDViewData>("ScriptableObject/HUDViewData");
        }
    }

    [Serializable]
    public class HUDMode
    {
        public string modeType;
        /// <summary>
        /// The array starts with Move and then MyInfo, which is not the enum order, so an array
        /// index does not equal the enum value.
        /// </summary>
        public HUDViewData.ViewSetting[] ViewSettings = new HUDViewData.ViewSetting[]{
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Move),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.MyInfo),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Option),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Voice),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Emote),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.TextChat),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Attraction),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.News),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Hot),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Quest),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.Map),
            new HUDViewData.ViewSetting(HUDViewData.HUDViewType.VariableBtns),
        };

        public HUDMode(string modeType)
        {
            this.modeType = modeType;
        }
    }
}
