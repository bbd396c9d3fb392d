// Replacement for the Standard Assets cross-platform input (not served): a registry of named virtual
// axes that the touch controls write and GetAxis reads back.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, VirtualAxis> axes = new Dictionary<string, VirtualAxis>();

        static CrossPlatformInputManager() { Engine.ResetState += axes.Clear; }

        public static bool AxisExists(string name) => axes.ContainsKey(name);

        public static void RegisterVirtualAxis(VirtualAxis axis)
        {
            if (axes.ContainsKey(axis.name)) Debug.LogError("There is already a virtual axis named " + axis.name + " registered.");
            else axes.Add(axis.name, axis);
        }

        public static void UnRegisterVirtualAxis(string name) => axes.Remove(name);

        public static float GetAxis(string name) => axes.TryGetValue(name, out var axis) ? axis.GetValue : 0f;

        public class VirtualAxis
        {
            public string name { get; private set; }
            public float GetValue { get; private set; }

            public VirtualAxis(string name) { this.name = name; }

            public void Update(float value) => GetValue = value;
            public void Remove() => UnRegisterVirtualAxis(name);
        }
    }
}
