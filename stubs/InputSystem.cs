// Stand-in for Unity's Input System package (UnityEngine.InputSystem), and for the UI namespaces that
// the scripts only name in `using`.
using System.Linq;
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Vector2Control
    {
        // Where the host's mouse stands on the screen.
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class InputValue { }

    // Sends its actions as messages (OnClick, OnCloseApp) to the behaviours on its GameObject.
    public class PlayerInput : MonoBehaviour
    {
        public string currentControlScheme;

        public void SendAction(string action)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
                Host.Call(behaviour, "On" + action, new InputValue());
        }
    }
}

namespace UnityEngine.EventSystems { internal class Placeholder { } }

namespace UnityEngine.UIElements { internal class Placeholder { } }
