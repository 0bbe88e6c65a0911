// Stand-in for the Unity engine: object model (Object, GameObject, Component, Behaviour, MonoBehaviour, Transform).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of every engine object. A destroyed object compares equal to null and converts to false.</summary>
    public class Object
    {
        private string _name = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        internal static bool IsNull(Object o)
        {
            return o is null || o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other is null && destroyed;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        /// <summary>Builds a new copy of a registered prefab asset in the world and runs Awake on what it built.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return EngineLoop.Instantiate(original);
        }

        /// <summary>Destroys at once: OnDestroy on each awoken MonoBehaviour of the object and its children; a destroyed component leaves its object.</summary>
        public static void Destroy(Object obj)
        {
            EngineLoop.DestroyObject(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineLoop.DestroyObject(obj);
        }

        /// <summary>Keeps a root object (and its children) across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (!IsNull(go))
            {
                go.keep = true;
            }
        }

        /// <summary>The first living component of type T on an active object, in creation order.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in EngineLoop.World)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (c is T found && !c.destroyed)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool pending;      // created inside a build whose Awake pass has not run yet
        internal bool isAsset;      // a prefab asset: not in the world, no lifecycle
        internal bool keep;         // DontDestroyOnLoad
        internal string prefabPath; // set on prefab assets
        private bool _activeSelf = true;

        public Transform transform { get; private set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        /// <summary>With typeof(RectTransform) among the components, the object's transform is a RectTransform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(transform);
            EngineLoop.Register(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy); }
        }

        /// <summary>Activating runs Awake on components never awoken; deactivating stops the coroutines below.</summary>
        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            EngineLoop.ActivityChanged(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Awake runs at once unless the object is inactive or part of a build still in progress.</summary>
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform))
                {
                    ReplaceTransform();
                }
                return transform;
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
            {
                EngineLoop.Wake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public void SendMessage(string methodName)
        {
            EngineLoop.SendMessage(this, methodName, null);
        }

        public void SendMessage(string methodName, object value)
        {
            EngineLoop.SendMessage(this, methodName, value);
        }

        /// <summary>The first active object with this name, in creation order.</summary>
        public static GameObject Find(string name)
        {
            return EngineLoop.World.Find(go => go.name == name && go.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return EngineLoop.World.Find(go => go.tag == tag && go.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.World.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        private void ReplaceTransform()
        {
            Transform old = transform;
            RectTransform rect = new RectTransform { gameObject = this, position = old.position, rotation = old.rotation };
            rect.parentT = old.parentT;
            if (!(old.parentT is null))
            {
                old.parentT.children[old.parentT.children.IndexOf(old)] = rect;
            }
            rect.children.AddRange(old.children);
            foreach (Transform child in rect.children)
            {
                child.parentT = rect;
            }
            components[components.IndexOf(old)] = rect;
            old.destroyed = true;
            transform = rect;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        public void SendMessage(string methodName)
        {
            gameObject.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            gameObject.SendMessage(methodName, value);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        /// <summary>A disabled behaviour gets no Start or Update; its coroutines keep running.</summary>
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    StateChanged();
                }
            }
        }

        /// <summary>Called by the engine after Awake, after enabled changes and after destruction.</summary>
        internal virtual void StateChanged()
        {
        }
    }

    /// <summary>Scripts: Awake, Start, Update and OnDestroy are found by name (private too) and called by the loop.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        /// <summary>Runs the routine to its first yield at once.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine, null);
        }

        /// <summary>Starts the parameterless IEnumerator method of that name; StopCoroutine(name) can stop it.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            var method = EngineLoop.FindMethod(GetType(), methodName, 0);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, (IEnumerator)EngineLoop.Call(method, this, null), methodName);
        }

        public void StopCoroutine(string methodName)
        {
            EngineLoop.StopCoroutine(this, methodName);
        }

        /// <summary>Calls the parameterless method of that name after `time` seconds of game time.</summary>
        public void Invoke(string methodName, float time)
        {
            EngineLoop.Invoke(this, methodName, time);
        }
    }

    /// <summary>World-space placement. Parents keep their children in order but never move them.</summary>
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        private Quaternion _rotation = Quaternion.identity;

        public Vector3 position { get; set; }

        public Quaternion rotation
        {
            get { return _rotation; }
            set { _rotation = value.Normalized(); }
        }

        public Vector3 eulerAngles
        {
            get { return _rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent)
        {
            if (ReferenceEquals(parentT, parent))
            {
                return;
            }
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            EngineLoop.ActivityChanged(gameObject);
        }

        /// <summary>Turns by `angle` degrees about the world axis through `point`: position and rotation both turn.</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * _rotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    /// <summary>Marks a private field the scene files would set; the stand-in scenes set such fields by reflection.</summary>
    public sealed class SerializeField : Attribute
    {
    }
}
