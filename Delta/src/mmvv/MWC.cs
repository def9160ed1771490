/*
 * Generates pseudo-random 16-bit numbers by multiply-with-carry: one 32-bit state, seeded by the
 * constructor, is advanced by each Next, and NextFloat scales the result into 0 through 1.
 */
using System;
using UnityEngine;

namespace mmvv
{
    /// <summary>
    /// MWCで使う乱数ジェネレーターです。 Unity標準のRandom.Rangeを使うとログインのタイミングによって0~999の間に偏りが生じるので自作することにした。
    /// </summary>
    public class Mwc
    {
        private UInt32 _x = 0;
        ///省略は出来ない。必ず引数を読むこと#
        public Mwc(int seed)
        {
            // Only the seed's low 16 bits are kept and the high half starts at 0xFFFF as the
            // carry, so seed 1 gives 0xFFFF0001.
            _x = (uint)(unchecked((int)0xFFFF0000) | ((int)seed & 0xFFFF));
        }

        /// Multiply-with-carry Random Number Generator
        /// 0~65535
        public int Next()
        {
            // The largest possible product plus carry, 65535*62905 = 4,122,479,175, fits in a
            // uint; from 0xFFFF0001 this gives 128439, and Next returns 62903.
            _x = (_x & 0xFFFF) * 62904 + (_x >> 16);
            return (Int32)_x & 0xFFFF;
        }

        /// 0.0～1.0
        public float NextFloat()
        {
            // The divisor is 65535, so a Next result of 65535 gives exactly 1.0.
            return (float)Next() / (float)0xFFFF;
        }
    }
};//namespace mmvv
