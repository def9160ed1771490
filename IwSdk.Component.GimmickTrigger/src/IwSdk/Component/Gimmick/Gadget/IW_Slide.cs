using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A slide show: a list of pictures shown one at a time on spriteView_, fitted to the
    /// background slideBG_ when slideImageRate_ is set. The client moves SlideIdx on the slide
    /// actions (eSLIDE_TYPE) and shares it with the other players.
    /// </summary>
    public class IW_Slide : IW_GimmickBase
    {
        //--------------------------------------------------------------
        // スライドの操作
        public enum eSLIDE_TYPE
        {
            Init,       //最初の1枚
            Next,       //次へ
            Previous,   //前へ
            End,        //非表示
            PageJump,   //指定のページへ
        }

        //--------------------------------------------------------------
        [System.Serializable]
        public class SlideData
        {
            public Sprite viewImageSprite_ = null;
            public float viewImageRate_ = 1f;       //表示の倍率
        }

        //--------------------------------------------------------------
        public Image spriteView_ = null;                            //表示先
        public GameObject slideBG_ = null;                          //背景（大きさの基準）
        public List<SlideData> slideList_ = new List<SlideData>();
        public bool slideImageLoop_ = false;                        //端でループする
        public bool slideImageRate_ = false;                        //背景に合わせる

        //--------------------------------------------------------------
        // 表示中の番号（-1で非表示）
        public int SlideIdx { get; set; } = -1;
    }
}
