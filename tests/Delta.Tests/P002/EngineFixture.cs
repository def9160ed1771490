using System;
using System.IO;
using System.Threading;
using UnityEngine.StandIn;

namespace Delta.Tests.P002
{
    /// <summary>Fresh engine state with a data folder of its own, for one test.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "p002-" + Guid.NewGuid().ToString("N"));
        readonly string _previousDataFolder = EngineLoop.DataFolder;

        protected EngineTest()
        {
            EngineLoop.Reset();
            EngineLoop.DataFolder = DataFolder;
            // The first frame makes the engine's main-thread context current on this thread.
            EngineLoop.Tick();
        }

        protected static SynchronizationContext MainContext => SynchronizationContext.Current;

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            EngineLoop.DataFolder = _previousDataFolder;
            if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
        }
    }
}
