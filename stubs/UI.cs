// Stand-in for uGUI (UnityEngine.UI, UnityEngine.Events), TextMeshPro (TMPro), the Input System's
// message types (UnityEngine.InputSystem) and the URP Volume (UnityEngine.Rendering). Nothing is
// drawn: the start reads these components and prints them.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : Behaviour
    {
        public string text = "";
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Behaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// What PlayerInput sends with an On{Action} message: a Vector2 for sticks, a float for buttons.
    /// </summary>
    public class InputValue
    {
        private readonly object value;

        public InputValue(object value)
        {
            this.value = value;
        }

        public bool isPressed => value is float f && f >= 0.5f;

        public T Get<T>() => (T)value;
    }

    public class PlayerInput : Behaviour
    {
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public float weight = 1f;
    }
}
