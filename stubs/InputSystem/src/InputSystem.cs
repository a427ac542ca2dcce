// Stand-in for Unity's input system package (UnityEngine.InputSystem), not the package: an action holds its
// bindings, and an override sets a binding's overridePath; nothing reads a device.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string effectivePath => overridePath ?? path;
    }

    public sealed class InputAction
    {
        private readonly List<InputBinding> list = new List<InputBinding>();

        public InputAction(string name = null, params InputBinding[] bindings)
        {
            this.name = name;
            list.AddRange(bindings);
        }

        public string name { get; }
        public IReadOnlyList<InputBinding> bindings => list;

        /// <summary>Sets overridePath on the binding of the same name (or path).</summary>
        public void ApplyBindingOverride(InputBinding binding)
        {
            int i = list.FindIndex(b => b.name == binding.name && (binding.name != null || b.path == binding.path));
            if (i < 0) return;
            var b2 = list[i];
            b2.overridePath = binding.overridePath;
            list[i] = b2;
        }
    }
}
