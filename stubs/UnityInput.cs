// Stand-in for Unity's Input System (UnityEngine.InputSystem): actions whose values come from the
// host (Engine.input) in place of a device. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        public string name;
        private float value;

        public InputAction(string name) => this.name = name;

        /// <summary>True only in the frame where the value went from 0 to non-zero.</summary>
        public bool triggered { get; private set; }
        /// <summary>Raised in the frame the action is pressed.</summary>
        public event Action<CallbackContext> performed;

        public void Enable()
        {
            if (!enabledActions.Contains(this)) enabledActions.Add(this);
        }

        public T ReadValue<T>() where T : struct => (T)(object)value;

        /// <summary>At the start of each frame: reads the host's values, sets triggered, raises performed.</summary>
        internal static void UpdateAll()
        {
            foreach (var a in enabledActions.ToList()) {
                Engine.input.TryGetValue(a.name, out var v);
                a.triggered = a.value == 0 && v != 0;
                a.value = v;
                if (a.triggered) a.performed?.Invoke(new CallbackContext());
            }
        }

        public struct CallbackContext { }
    }
}
