// Stand-in for Unity's UI and event system (not Unity's code): widgets keep the values the game sets;
// the example and the tests call the handlers that buttons would call.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    public class UnityEvent<T0> {
        readonly List<Action<T0>> listeners = new List<Action<T0>>();
        public void AddListener(Action<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine.UI {
    public class Graphic : Behaviour {
        public Color color = Color.white;
    }

    public class Text : Graphic {
        public string text = "";
    }

    public class Image : Graphic { }

    public class Canvas : Behaviour { }

    public class Selectable : Behaviour {
        public bool interactable = true;
    }

    public class Button : Selectable { }

    public class InputField : Selectable {
        public string text = "";
        public bool focused;
        public void ActivateInputField() => focused = true;
    }

    public class Slider : Selectable {
        float current;
        public readonly Events.UnityEvent<float> onValueChanged = new Events.UnityEvent<float>();
        public float value {
            get => current;
            set {
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.EventSystems {
    public class EventSystem : Behaviour {
        public static EventSystem current;
        /// <summary>Whether the pointer is over UI; set by the example or a test.</summary>
        public bool pointerOverGameObject;
        public bool IsPointerOverGameObject() => pointerOverGameObject;
        internal override void OnAwake() => current = this;
    }
}
