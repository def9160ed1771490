/*
 * Interpolates linearly, over a given time, from the value current at Start to a target.
 * Update(delta) advances the timer and a rate from 0 to 1. CurrentValue maps that rate between the
 * start and the target while increasing, and returns the target once fixed.
 */
using UnityEngine;

namespace Delta.Core.Utility
{
    public class RateValueUnit
    {
        public float CurrentRate { get { return currentRate_; } }

        public enum State
        {
            Fix,
            Increasing,
        }

        State state_ = State.Fix;

        float aimValue_ = 0f;
        float startValue_ = 0f;

        float timer_ = 0f;
        float maxTimer_ = 0f;

        float currentRate_ = 0f;

        public void Update(float delta)
        {
            switch (state_)
            {
                case State.Increasing:
                    timer_ += delta;
                    // Once the elapsed time reaches the limit, the state snaps to Fix with rate 1,
                    // so later deltas are ignored.
                    if (timer_ >= maxTimer_)
                    {
                        state_ = State.Fix;
                        currentRate_ = 1f;
                    }
                    else
                    {
                        // Example: with time 5 and 2 seconds elapsed, the rate is 0.4; going from
                        // 0 toward 17, CurrentValue is 0.4 * 17 + 0 = 6.8.
                        currentRate_ = timer_ / maxTimer_;
                    }
                    break;
            }
        }

        public void Start(float aimValue, float time)
        {
            // Read before the target changes, so retargeting mid-way starts from the interpolated
            // position rather than from the old target.
            startValue_ = CurrentValue;
            aimValue_ = aimValue;
            timer_ = 0f;

            if (time > 0f)
            {
                maxTimer_ = time;
                state_ = State.Increasing;
            }
            else
            {
                // A zero or negative time skips interpolation: the state is Fix, and CurrentValue
                // returns the new target at once.
                maxTimer_ = 0f;
                state_ = State.Fix;
            }
        }

        public float CurrentValue
        {
            get
            {
                switch (state_)
                {
                    case State.Increasing:
                        {
                            float val = aimValue_ - startValue_;
                            return (currentRate_ * val) + startValue_;
                        }
                }

                return aimValue_;
            }
        }
    }
}
