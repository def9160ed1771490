/*
 * Fades a colour over a set time, driven by the base class's per-frame Polling. StartFadeColor
 * resets the elapsed time and arms the fade, and each poll calls Manipulate to advance current_,
 * which GetColor hands to the client. Once the fade ends, polls return false and the client's
 * ExecutePolling stops being called.
 */
using UnityEngine;

namespace IwSdk.Component.Update
{
    /// <summary>
    /// A colour fade of the renderer on the same object: from one colour to another over a time.
    /// The client reads the current colour (GetColor) and writes it to the material.
    /// </summary>
    public class IW_UpdateFadeColor : IW_UpdateBase
    {
        //--------------------------------------------------------------
        Color from_ = Color.white;
        Color to_ = Color.white;
        Color current_ = Color.white;
        float fadeTime_ = 0f;
        float elapsed_ = 0f;
        bool isFading_ = false;

        //--------------------------------------------------------------
        public void InitColor(Color color)
        {
            from_ = to_ = current_ = color;
        }

        public Color GetColor()
        {
            return current_;
        }

        //--------------------------------------------------------------
        // 今の色からtoへ
        public void StartFadeColor(Color to, float time)
        {
            StartFadeColor(current_, to, time);
        }

        public void StartFadeColor(Color from, Color to, float time)
        {
            from_ = from;
            to_ = to;
            current_ = from;
            fadeTime_ = time;
            elapsed_ = 0f;
            isFading_ = true;
        }

        // timeだけ進める
        public void Manipulate(float time)
        {
            elapsed_ += time;
            // A zero or negative time jumps straight to to_. Otherwise, for example, fadeTime_ 2
            // and elapsed_ 0.5 give rate 0.25, and the clamp holds the colour at to_ after the
            // end.
            var rate = fadeTime_ <= 0f ? 1f : Mathf.Clamp01(elapsed_ / fadeTime_);
            current_ = Color.Lerp(from_, to_, rate);
        }

        //--------------------------------------------------------------
        protected override bool OnPolling(float delta)
        {
            if (!isFading_)
            {
                return false;
            }
            Manipulate(delta);
            // The finishing step still returns true, so the client applies the final to_ colour
            // before polls go quiet.
            if (fadeTime_ <= elapsed_)
            {
                isFading_ = false;
            }
            return true;
        }
    }
}
