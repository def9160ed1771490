/*
 * Reuses GameObjects cloned from a source instead of creating them each time. Every clone, free or
 * handed out, sits in pool and counts toward poolObjectNumLimit, while inUse marks the ones handed
 * out. GetObjectByName hands out a free object with that name or clones a new one, ReleasePool
 * hides it and puts it back under this object, and AdjustPool fills the pool to the limit or trims
 * free objects above it. AdjustPool and GetObjectByName first drop entries whose objects were
 * destroyed elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// 使い回すオブジェクトのプール。使っていないオブジェクトは非表示でこのオブジェクトの子に置く。
    /// 数は poolObjectNumLimit まで
    /// </summary>
    public class ObjectPool : MonoBehaviour
    {
        /// <summary>作るオブジェクトの元(GetObjectByName で元を渡さないとき、AdjustPool で作るとき)</summary>
        public GameObject targetObject = null;

        /// <summary>プールのオブジェクトの数の上限</summary>
        public int poolObjectNumLimit = 10;

        /// <summary>
        /// Every object the pool made, both free and handed out; inUse is always a subset of it.
        /// </summary>
        private readonly List<GameObject> pool = new List<GameObject>();

        /// <summary>取り出されて使われているオブジェクト</summary>
        private readonly HashSet<GameObject> inUse = new HashSet<GameObject>();

        /// <summary>
        /// プールの数を上限に合わせる。targetObject があれば上限まで作って置き、上限を超えた分は
        /// 使っていないものから消す
        /// </summary>
        public void AdjustPool()
        {
            // Destroyed objects compare equal to null in Unity, so dropping them first keeps the
            // count against the limit accurate.
            RemoveDestroyed();
            if (targetObject != null)
            {
                while (pool.Count < poolObjectNumLimit)
                {
                    Release(Create(targetObject, targetObject.name));
                }
            }
            // Walks from the end so RemoveAt never shifts an index still to be visited; handed-out
            // objects are skipped, so with too many in use the pool stays above the limit.
            for (int i = pool.Count - 1; i >= 0 && pool.Count > poolObjectNumLimit; i--)
            {
                if (!inUse.Contains(pool[i]))
                {
                    Destroy(pool[i]);
                    pool.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// 名前が name の使っていないオブジェクトを取り出す。無ければ source(無ければ targetObject)から作る。
        /// 上限に達していて作れなければ null
        /// </summary>
        public GameObject GetObjectByName(string name, bool active, Transform parent, GameObject source)
        {
            RemoveDestroyed();
            // Takes the first free object whose name matches; objects are named at creation, so
            // the name marks which source they came from.
            GameObject found = pool.Find(obj => !inUse.Contains(obj) && obj.name == name);
            if (found == null)
            {
                GameObject original = source != null ? source : targetObject;
                // The limit counts handed-out objects too, so with limit 10 and 10 in use a new
                // name gets null.
                if (original == null || pool.Count >= poolObjectNumLimit)
                {
                    return null;
                }
                found = Create(original, name);
            }

            inUse.Add(found);
            // With no parent the object stays under this pool; false keeps its local position,
            // rotation and scale.
            found.transform.SetParent(parent != null ? parent : transform, false);
            found.SetActive(active);
            return found;
        }

        /// <summary>
        /// プールのオブジェクトを返す(非表示にしてプールに戻す)。プールのものでなければ false
        /// </summary>
        public bool ReleasePool(GameObject obj)
        {
            // Only objects this pool made are taken back, so an unrelated object is never hidden
            // or reparented.
            if (obj == null || !pool.Contains(obj))
            {
                return false;
            }
            Release(obj);
            return true;
        }

        /// <summary>
        /// プールのオブジェクトをすべて消す
        /// </summary>
        public void DestroyPoolObjects()
        {
            foreach (GameObject obj in pool)
            {
                if (obj != null)
                {
                    Destroy(obj);
                }
            }
            pool.Clear();
            inUse.Clear();
        }

        private void RemoveDestroyed()
        {
            pool.RemoveAll(obj => obj == null);
            inUse.RemoveWhere(obj => obj == null);
        }

        private GameObject Create(GameObject original, string name)
        {
            GameObject obj = Instantiate(original, transform);
            obj.name = name;
            pool.Add(obj);
            return obj;
        }

        private void Release(GameObject obj)
        {
            inUse.Remove(obj);
            obj.SetActive(false);
            // Back under the pool so the object is out of the scene hierarchy it was used in.
            obj.transform.SetParent(transform, false);
        }
    }
}
