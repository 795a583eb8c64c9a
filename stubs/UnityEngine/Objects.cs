// Stand-in for Unity's object model (UnityEngine): Object with Unity's null equality for destroyed
// objects, GameObject, Component, Behaviour and MonoBehaviour, Instantiate and Destroy. The frame
// loop that drives them is in Engine.cs. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string pName = string.Empty;
        internal bool destroyed;

        public virtual string name { get => pName; set => pName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj, float t = 0f) => Engine.destroy(obj, t);

        /// <summary>
        /// A child object, or a component on one, moves its whole root object here. Unity acts only
        /// on root objects and warns when it is given a child.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                SceneManagement.SceneManager.moveToDontDestroy(go.transform.root.gameObject);
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Engine.instantiate(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            return (T)Engine.instantiate(original, parent, true, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return SceneManagement.SceneManager.allLoadedObjects()
                .Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<T>())
                .ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool pActiveSelf = true;
        internal SceneManagement.Scene pScene;

        /// <summary>Stand-in only: a prefab is a template that never runs; Instantiate makes live copies of it.</summary>
        public bool isPrefab { get; set; }

        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag only compares the strings. Unity
        /// refuses a tag that is not in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as the layer here, while Unity takes only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type tType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Engine.create(tType);
            transform.gameObject = this;
            this.components.Add(transform);
            SceneManagement.SceneManager.adopt(this);
            foreach (Type t in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(t);
        }

        public SceneManagement.Scene scene => transform.root.gameObject.pScene;

        public bool activeSelf => pActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !pActiveSelf)
                    return false;
                Transform p = transform.parent;
                return p == null ? !isPrefab : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (pActiveSelf == value)
                return;
            bool was = activeInHierarchy;
            pActiveSelf = value;
            bool now = activeInHierarchy;
            if (!was && now)
                Engine.activate(this);
            else if (was && !now)
                Engine.deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type r = req.m_Type0;
                if (r != null && GetComponent(r) == null && !typeof(Transform).IsAssignableFrom(r))
                    AddComponent(r);
            }
            Component c = (Component)Engine.create(type);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy)
                Engine.activate(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var ret = new List<T>();
            collect(transform, includeInactive, ret);
            return ret.ToArray();
        }

        static void collect<T>(Transform t, bool includeInactive, List<T> ret)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
                return;
            ret.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children.ToList())
                collect(child, includeInactive, ret);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>()
        {
            var ret = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                ret.AddRange(t.gameObject.components.OfType<T>());
            return ret.ToArray();
        }

        public void SendMessage(string methodName, object value = null)
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
                Engine.call(b, methodName, value);
        }

        public bool CompareTag(string t) => tag == t;

        /// <summary>Finds an active object by name, or by a path of names from a root ("Canvas/Menu/Play").</summary>
        public static GameObject Find(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            foreach (GameObject root in SceneManagement.SceneManager.allLoadedObjects().Where(g => g.transform.parent == null))
            {
                if (!root.activeInHierarchy)
                    continue;
                if (parts.Length > 1)
                {
                    if (root.name != parts[0])
                        continue;
                    Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
                else
                {
                    GameObject found = root.GetComponentsInChildren<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == path);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
        public bool CompareTag(string t) => gameObject.CompareTag(t);
    }

    public class Behaviour : Component
    {
        bool pEnabled = true;

        public bool enabled
        {
            get => pEnabled;
            set
            {
                if (pEnabled == value)
                    return;
                pEnabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy)
                {
                    if (value) Engine.enable(mb);
                    else Engine.disable(mb);
                }
            }
        }

        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;

        public void Invoke(string methodName, float time) => Engine.invoke(this, methodName, time, -1f);

        public void CancelInvoke() => Engine.cancelInvoke(this, null);

        public void CancelInvoke(string methodName) => Engine.cancelInvoke(this, methodName);

        public bool IsInvoking() => Engine.isInvoking(this, null);

        public bool IsInvoking(string methodName) => Engine.isInvoking(this, methodName);

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.startCoroutine(this, routine);

        public void StopCoroutine(IEnumerator routine) => Engine.stopCoroutines(this, c => c.routine == routine);

        public void StopCoroutine(Coroutine routine) => Engine.stopCoroutines(this, c => c == routine);

        public void StopAllCoroutines() => Engine.stopCoroutines(this, c => true);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Engine.create(typeof(T));
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object waiting;
        internal float resumeAt;
        internal int steppedFrame = -1;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Operations here are done as soon as they are made. So progress is only ever 0 or 1,
        /// while Unity's progress passes through values in between as an operation runs.
        /// </summary>
        public virtual bool isDone { get; internal set; } = true;
        public float progress => isDone ? 1f : 0f;
    }
}
