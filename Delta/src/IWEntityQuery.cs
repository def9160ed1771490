/*
 * Tracks lost entities and sends server queries for them, at most once while a query is pending.
 * EntityLost and InsideNearcast drive the re-queries, and QueryResult clears the pending state
 * when an answer arrives. EntityRemove and Clear forget entities. All state is static and shared;
 * the lock guards only the states dictionary, while the two pending lists are changed outside it.
 */
using IwSdk;
using IwSdk.Component.Gimmick;
using System.Collections.Generic;
using UnityEngine;

public class IWEntityQuery
{
    class EntityState
    {
        public bool IsLost { get; set; } = false;
        public bool NeedQuery { get; set; } = false;
        public double LastUpdateTime { get; set; } = 0.0;
    }

    static volatile UnityEngine.Object lockObj = new UnityEngine.Object();
    static Dictionary<ulong, EntityState> states = new Dictionary<ulong, EntityState>();
    static List<IW_GimmickSynchronize> gimmickQuery = new List<IW_GimmickSynchronize>();
    /// <summary>
    /// Entity IDs with a query in flight; an ID leaves only through QueryResult, EntityRemove,
    /// Clear or the timed retry in InsideNearcast.
    /// </summary>
    static List<ulong> entityQuery = new List<ulong>();

    /// <summary>
    /// Seconds since LastUpdateTime before InsideNearcast retries an entity still marked NeedQuery.
    /// </summary>
    const double QUERY_TIME = 3.0;

    public static void EntityLost(ulong entityID)
    {
        if (entityID == 0)
            return;

        EntityState state = null;
        lock(lockObj)
        {
            if (states.ContainsKey(entityID))
            {
                state = states[entityID];
            }
            else
            {
                state = new EntityState();
                states.Add(entityID, state);
            }
        }
        state.IsLost = true;
        state.NeedQuery = true;
    }

    public static bool IsEntityLost(ulong entityID)
    {
        lock (lockObj)
        {
            if (states.ContainsKey(entityID))
            {
                return states[entityID].IsLost;
            }
        }
        return false;
    }

    public static void QueryEntity(ulong entityID)
    {
        // ID 0 is never queried, and an ID already pending is not sent again.
        if (entityID == 0 ||
            entityQuery.Contains(entityID))
            return;

        IWClient.Instance.QueryEntity(entityID);
        entityQuery.Add(entityID);
    }


    public static void QueryEntity(IW_GimmickSynchronize gimmick)
    {
        if (gimmick == null)
            return;

        // Holder gimmicks that already have an entity ID are not queried; other gimmicks with an
        // ID query by ID, only those without one fall back to the UUID, and a gimmick with neither
        // does nothing.
        if (gimmick.EntityID > 0 &&
            gimmick is IW_HolderSynchronize)
            return;

        if (gimmick.EntityID > 0)
        {
            QueryEntity(gimmick.EntityID);
            return;
        }
        if (gimmick.UUID > 0 &&
            !gimmickQuery.Contains(gimmick))
        {
            IWClient.Instance.QueryEntityByUUID(gimmick.UUID);
            gimmickQuery.Add(gimmick);
        }
    }

    // クエリの結果
    public static void QueryResult(ulong entityID, ulong UUID)
    {
        if (entityID == 0)
            return;

        entityQuery.Remove(entityID);
        // Gimmicks are dropped on either match because a UUID query may have been filed before the
        // gimmick had an entity ID.
        gimmickQuery.RemoveAll((g) => g.EntityID == entityID || g.UUID == UUID);

        EntityState state = null;
        lock (lockObj)
        {
            if (states.ContainsKey(entityID))
            {
                state = states[entityID];
            }
            else
            {
                state = new EntityState();
                states.Add(entityID, state);
            }
        }
        state.IsLost = false;
        state.NeedQuery = false;
        state.LastUpdateTime = IWTime.CurrentTime;
    }

    // 生成可視
    public static void InsideNearcast(ulong entityID)
    {
        lock (lockObj)
        {
            if (states.ContainsKey(entityID))
            {
                var state = states[entityID];
                state.IsLost = false;
                // 一定時間内にクエリが返ってこなかったら再クエリ
                if (state.NeedQuery &&
                    IWTime.CurrentTime - state.LastUpdateTime > QUERY_TIME)
                {
                    // Removing the ID first lets QueryEntity pass its duplicate check. Example: a
                    // state created by EntityLost has LastUpdateTime 0, so at time 10 it is
                    // re-queried and stamped 10; at 12 the gap is 2 and nothing is sent, and at
                    // 13.5 the gap is 3.5 and it queries again.
                    entityQuery.Remove(entityID);
                    QueryEntity(entityID);
                    state.LastUpdateTime = IWTime.CurrentTime;
                }
            }
            else
            {
                // An unknown entity is queried without creating a state; states appear only
                // through EntityLost or QueryResult.
                QueryEntity(entityID);
            }
        }
    }

    public static void EntityRemove(ulong entityID)
    {
        lock (lockObj)
        {
            if (states.ContainsKey(entityID))
                states.Remove(entityID);
        }
        entityQuery.Remove(entityID);
        gimmickQuery.RemoveAll((g) => g.EntityID == entityID);
    }

    public static void Clear()
    {
        lock(lockObj)
        {
            states.Clear();
        }
        gimmickQuery.Clear();
        entityQuery.Clear();
    }
}
