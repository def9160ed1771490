/*
 * Gives each test a freshly reset engine loop and cleared static gimmick hooks, and records
 * Warning-level log messages in `warnings` while the test runs. Resetting in both the constructor
 * and Dispose keeps state from one test out of the next, even when a test fails midway. The
 * helpers build a gimmick with a given cast type, parent new objects under a component's
 * transform, add action clusters named after their type, and overwrite serialized fields from
 * JSON.
 */
using System;
using System.Collections.Generic;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P006
{
    // Engine objects for the gimmick tests: a fresh engine and cleared gimmick hooks per test.
    // The engine is one per process, so the test classes share the "Engine" collection.
    public abstract class GimmickScene : IDisposable
    {
        /// <summary>
        /// OnLog fills this with Warning messages only, and tests assert on its count.
        /// </summary>
        protected readonly List<string> warnings = new List<string>();

        protected GimmickScene()
        {
            EngineLoop.Reset();
            ClearHooks();
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            // Unsubscribing first keeps warnings raised during cleanup out of this test's list.
            Application.logMessageReceived -= OnLog;
            ClearHooks();
            EngineLoop.Reset();
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Warning) warnings.Add(condition);
        }

        static void ClearHooks()
        {
            // These hooks are static and outlive a test object, so passing null clears them for
            // the next test.
            IW_GimmickBase.SetOnTimerDelegate(null);
            IW_GimmickBase.SetServerTimeDelegate(null);
            IW_GimmickSynchronize.IsHolder = null;
            Input.ResetInputAxes();
        }

        protected static IW_GimmickBase NewGimmick(IW_CastType cast = IW_CastType.Broadcast)
        {
            var gimmick = new GameObject("gimmick").AddComponent<IW_GimmickBase>();
            gimmick.SetCastType(cast);
            return gimmick;
        }

        protected static GameObject Child(Component parent, string name)
        {
            var obj = new GameObject(name);
            // Passing false keeps the new object's local transform, so it sits at the parent's
            // origin.
            obj.transform.SetParent(parent.transform, false);
            return obj;
        }

        protected static IW_GimmickActionCluster AddAction(Component trigger, IW_GimmickActionType type)
        {
            // Naming the child after the action type gives one named object per action under the
            // trigger.
            var action = Child(trigger, type.ToString()).AddComponent<IW_GimmickActionCluster>();
            action.actionType_ = type;
            return action;
        }

        // Values a scene would give the serialized fields.
        protected static T Serialized<T>(T component, string json) where T : Component
        {
            // FromJsonOverwrite sets only the fields named in the JSON and leaves the others as
            // they are.
            JsonUtility.FromJsonOverwrite(json, component);
            return component;
        }
    }
}
