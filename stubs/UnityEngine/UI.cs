// Stand-in for the Unity engine: UI components (Text, Image, Button, Scrollbar, Slider, Mask, CanvasGroup), events and the EventSystem.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        /// <summary>Calls the listeners in the order they were added.</summary>
        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class Scrollbar : MonoBehaviour
    {
        private float _size = 0.2f;

        /// <summary>Clamped to 0..1.</summary>
        public float size
        {
            get { return _size; }
            set { _size = Mathf.Clamp01(value); }
        }
    }

    public class Slider : MonoBehaviour
    {
        private float _value;

        /// <summary>Clamped to the default range 0..1.</summary>
        public float value
        {
            get { return _value; }
            set { _value = Mathf.Clamp01(value); }
        }
    }

    public class Mask : MonoBehaviour
    {
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>`current` is the last EventSystem awoken or enabled; it is cleared when that one goes.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>The stand-in's own setting: what IsPointerOverGameObject answers.</summary>
        public static bool PointerOverGameObject { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        public bool IsPointerOverGameObject()
        {
            return PointerOverGameObject;
        }

        internal override void StateChanged()
        {
            if (!destroyed && awoken && enabled && gameObject.activeInHierarchy)
            {
                current = this;
            }
            else if (ReferenceEquals(current, this))
            {
                current = null;
            }
        }
    }
}
