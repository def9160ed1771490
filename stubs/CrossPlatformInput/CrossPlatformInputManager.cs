// Stand-in for UnityStandardAssets.CrossPlatformInput: named virtual axes that on-screen controls
// register, update and remove.
using System;
using System.Collections.Generic;

namespace UnityStandardAssets.CrossPlatformInput
{
    /// <summary>
    /// Keeps virtual axes in one static dictionary by name; registering a taken name throws, and
    /// removing an unknown name does nothing.
    /// </summary>
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, VirtualAxis> axes = new Dictionary<string, VirtualAxis>();

        public static void RegisterVirtualAxis(VirtualAxis axis)
        {
            if (axes.ContainsKey(axis.name)) {
                throw new ArgumentException("There is already a virtual axis named " + axis.name + " registered.");
            }
            axes.Add(axis.name, axis);
        }

        public static void UnRegisterVirtualAxis(string name)
        {
            axes.Remove(name);
        }

        public class VirtualAxis
        {
            private float m_Value;

            public VirtualAxis(string name)
            {
                this.name = name;
            }

            public string name { get; private set; }

            public float GetValue { get { return m_Value; } }

            public void Update(float value)
            {
                m_Value = value;
            }

            public void Remove()
            {
                UnRegisterVirtualAxis(name);
            }
        }
    }
}
