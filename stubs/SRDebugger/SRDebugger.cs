// Stand-in for SRDebugger (an in-game debug panel) and SRF's service manager: SRDebug.Init makes the
// debug service and its trigger service and registers them; the panel and trigger keep their state only,
// as nothing is drawn here.
using System;
using System.Collections.Generic;
using SRDebugger;
using SRDebugger.Services;
using SRF.Service;

public static class SRDebug
{
    public static IDebugService Instance { get; private set; }

    public static void Init()
    {
        if (Instance != null) {
            return;
        }
        SRServiceManager.RegisterService<IDebugTriggerService>(new DebugTriggerService());
        Instance = new DebugService();
        SRServiceManager.RegisterService<IDebugService>(Instance);
    }

    private sealed class DebugTriggerService : IDebugTriggerService
    {
        public bool IsEnabled { get; set; } = true;
        public PinAlignment Position { get; set; } = PinAlignment.TopLeft;
    }

    private sealed class DebugService : IDebugService
    {
        public bool IsTriggerEnabled
        {
            get { return SRServiceManager.GetService<IDebugTriggerService>().IsEnabled; }
            set { SRServiceManager.GetService<IDebugTriggerService>().IsEnabled = value; }
        }

        /// <summary>Nothing is drawn: the panel's state is all there is.</summary>
        public bool PanelShown { get; private set; }

        public void ShowDebugPanel(bool requireEntryCode = true)
        {
            PanelShown = true;
        }
    }
}

namespace SRDebugger
{
    public enum PinAlignment
    {
        TopLeft, TopRight, BottomLeft, BottomRight, CenterLeft, CenterRight, TopCenter, BottomCenter
    }

    public interface IDebugService
    {
        bool IsTriggerEnabled { get; set; }
        void ShowDebugPanel(bool requireEntryCode = true);
    }
}

namespace SRDebugger.Services
{
    public interface IDebugTriggerService
    {
        bool IsEnabled { get; set; }
        PinAlignment Position { get; set; }
    }
}

namespace SRF.Service
{
    public static class SRServiceManager
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static void RegisterService<T>(object service) where T : class
        {
            services[typeof(T)] = service;
        }

        /// <summary>The registered service of type T, or null when none is.</summary>
        public static T GetService<T>() where T : class
        {
            object service;
            return services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }
    }
}
