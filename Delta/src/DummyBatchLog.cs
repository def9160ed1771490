/*
 * Sums the sizes of sent entity payloads, grouped by sync offset. About once per real-time second,
 * it prints the number of Update calls since the last report, then the totals and a line for each
 * offset, and clears everything. AddRecord is fed by the send paths, and Update drains what they
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Delta.Core.Utility;
using UnityEngine;

public class DummyBatchLog : SingletonMonoBehaviour<DummyBatchLog> {
    private class Record {
        public int   Offset;
        public int   Len;
        public ulong EntityID;
    }

    private readonly Dictionary<int, List<Record>> record = new Dictionary<int, List<Record>>();

    private int   fpscounter;
    private int   FPS;
    private float lastFPStime;

    public void AddRecord(ulong entityID, int offset, int len) {
        // Each offset gets its list on first use, so every list in record holds at least one
        // entry.
        if (!record.ContainsKey(offset)) record.Add(offset, new List<Record>());
        record[offset].Add(new Record {EntityID = entityID, Offset = offset, Len = len});
    }

    private void Update() {
        fpscounter++;
        var t = Time.realtimeSinceStartup;
        if (t - lastFPStime >= 1) {
            FPS         = fpscounter;
            fpscounter  = 0;
            lastFPStime = t;
            Console.WriteLine("FPS: " + FPS + " s: " + record.Sum(o => o.Value.Sum(r => r.Len)) + " c: " + record.Sum(o => o.Value.Count));
            foreach (var kvp in record) {
                var s = kvp.Value.Sum(r => r.Len);
                // d is at least 1 because no list is empty. With lengths 10, 20 and 30 from
                // entities 1, 1 and 2: s is 60, d is 2, per is 30, and the integer count ratio 3 /
                // 2 prints as 1.
                var d = kvp.Value.Select(r => r.EntityID).Distinct().Count();
                Console.WriteLine(kvp.Key + ": " + s + " c: " + kvp.Value.Count + " per: " + s / d + " c: " + kvp.Value.Count / d);
            }

            record.Clear();
        }
    }
}
