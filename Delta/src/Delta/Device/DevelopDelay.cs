/*
 * Two per-frame slowdowns: DevelopDelay blocks the main thread for millisec milliseconds in each
 * Update, and DevelopDelayWastedMath runs tryNum iterations of random sine, cosine and tangent
 * sums whose result is discarded.
 */
using System.Threading;
using UnityEngine;

namespace Delta.Device
{
    /// <summary>
    /// 開発中に処理落ちしている効果を再現させるための物
    ///
    /// DO NOT USE IN PUBLISH
    /// </summary>
    public class DevelopDelay : MonoBehaviour
    {
        public int millisec = 1;

        void Update()
        {
            Thread.Sleep(millisec);
        }
    }

    public class DevelopDelayWastedMath : MonoBehaviour
    {
        public int tryNum = 0;

        void Update()
        {
            float buf = 0f;
            for (int i = 0; i < tryNum; i++)
            {
                float foo = Random.Range(0f, 1f);
                buf += Mathf.Sin(foo);
                buf += Mathf.Cos(foo);
                buf += Mathf.Tan(foo);
            }
        }
    }
}
