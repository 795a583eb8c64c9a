// Stand-in for the Unity player loop (not a Unity class): the host calls Engine.frame for each
// frame. A frame runs Start, Update, the coroutines, the Invoke calls, the tweens, LateUpdate, then
// the destruction of the objects that Destroy named. Awake and OnEnable run when an object becomes
// active; Engine.build holds them back while a scene is made, as a scene file would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
            public float repeat;
        }

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<(Object obj, float at)> toDestroy = new List<(Object, float)>();
        static readonly List<GameObject> pendingActivation = new List<GameObject>();
        static int buildDepth;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Frames run so far.</summary>
        public static int frameCount { get; private set; }

        /// <summary>Clears every scene, object, timer and tween, as a fresh start of the player.</summary>
        public static void reset()
        {
            SceneManagement.SceneManager.clear();
            behaviours.Clear();
            coroutines.Clear();
            invocations.Clear();
            toDestroy.Clear();
            pendingActivation.Clear();
            buildDepth = 0;
            frameCount = 0;
            Time.reset();
            Input.reset();
            DG.Tweening.DOTween.clear();
        }

        /// <summary>Runs the build with Awake and OnEnable held back until its objects are all made.</summary>
        public static void build(Action make)
        {
            buildDepth++;
            try
            {
                make();
            }
            finally
            {
                buildDepth--;
            }
            if (buildDepth == 0)
            {
                List<GameObject> pending = new List<GameObject>(pendingActivation);
                pendingActivation.Clear();
                foreach (GameObject go in pending)
                    if (go.activeInHierarchy) activate(go);
            }
        }

        /// <summary>Makes a prefab: a template object that never runs.</summary>
        public static GameObject prefab(string name, params Type[] components)
        {
            GameObject go = null;
            build(() =>
            {
                go = new GameObject(name, components);
                go.isPrefab = true;
                SceneManagement.SceneManager.release(go);
            });
            return go;
        }

        /// <summary>One frame of dt seconds of real time (scaled by Time.timeScale).</summary>
        public static void frame(float dt)
        {
            frameCount++;
            Time.advance(dt);
            Input.beginFrame();

            foreach (MonoBehaviour b in behaviours.ToList())
            {
                if (!b.started && runs(b))
                {
                    b.started = true;
                    call(b, "Start", null);
                }
            }
            foreach (MonoBehaviour b in behaviours.ToList())
                if (b.started && runs(b)) call(b, "Update", null);

            foreach (Coroutine c in coroutines.ToList())
                if (!c.done && ready(c)) step(c);

            foreach (Invocation inv in invocations.Where(i => i.at <= Time.time).OrderBy(i => i.at).ToList())
            {
                if (!invocations.Contains(inv))
                    continue;
                if (inv.owner == null)
                {
                    invocations.Remove(inv);
                    continue;
                }
                if (inv.repeat > 0) inv.at += inv.repeat;
                else invocations.Remove(inv);
                call(inv.owner, inv.method, null);
            }

            DG.Tweening.DOTween.update(Time.deltaTime, Time.unscaledDeltaTime);

            foreach (MonoBehaviour b in behaviours.ToList())
                if (b.started && runs(b)) call(b, "LateUpdate", null);

            foreach (var d in toDestroy.Where(d => d.at <= Time.time).ToList())
            {
                toDestroy.Remove(d);
                destroyNow(d.obj);
            }
            Input.endFrame();
        }

        static bool runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        internal static object create(Type type)
        {
            return Activator.CreateInstance(type, true);
        }

        #region lifecycle

        internal static void activate(GameObject go)
        {
            if (buildDepth > 0)
            {
                if (!pendingActivation.Contains(go))
                    pendingActivation.Add(go);
                return;
            }
            if (!go.activeInHierarchy)
                return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (b.destroyed)
                    continue;
                if (!b.awoken)
                {
                    b.awoken = true;
                    behaviours.Add(b);
                    call(b, "Awake", null);
                }
                if (b.enabled && !b.onEnabled && go.activeInHierarchy)
                    enable(b);
            }
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeInHierarchy) activate(child.gameObject);
        }

        internal static void deactivate(GameObject go)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                disable(b);
                stopCoroutines(b, c => true);
            }
            foreach (Transform child in go.transform.children.ToList())
                deactivate(child.gameObject);
        }

        internal static void enable(MonoBehaviour b)
        {
            if (!b.awoken || b.onEnabled)
                return;
            b.onEnabled = true;
            call(b, "OnEnable", null);
        }

        internal static void disable(MonoBehaviour b)
        {
            if (!b.onEnabled)
                return;
            b.onEnabled = false;
            call(b, "OnDisable", null);
        }

        /// <summary>Calls a method by name, as Unity calls its messages: the most derived one, whatever its access.
        /// An exception it throws is logged and ends that call only.</summary>
        internal static bool call(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = find(b.GetType(), name, arg != null);
            if (m == null && arg != null)
                m = find(b.GetType(), name, false);
            if (m == null)
                return false;
            try
            {
                m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        static MethodInfo find(Type type, string name, bool withArg)
        {
            var key = (type, name + (withArg ? "/1" : "/0"));
            if (methods.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (withArg ? 1 : 0));
                if (found != null)
                    break;
            }
            methods[key] = found;
            return found;
        }

        #endregion

        #region destroy

        internal static void destroy(Object obj, float t)
        {
            if (obj == null)
                return;
            toDestroy.Add((obj, Time.time + t));
        }

        internal static void destroyNow(Object obj)
        {
            if (obj == null)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    deactivate(go);
                destroyTree(go);
                if (go.transform.parent != null)
                    go.transform.parent.children.Remove(go.transform);
                else
                    SceneManagement.SceneManager.release(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b)
                {
                    disable(b);
                    finish(b);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                // A Transform reaches this branch and is only flagged destroyed, staying among its
                // object's components. Unity refuses to destroy a Transform and logs an error
                // instead.
                obj.destroyed = true;
            }
        }

        static void destroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList())
                destroyTree(child.gameObject);
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour b)
                    finish(b);
                c.destroyed = true;
            }
            go.destroyed = true;
        }

        static void finish(MonoBehaviour b)
        {
            if (b.awoken)
                call(b, "OnDestroy", null);
            behaviours.Remove(b);
            stopCoroutines(b, c => true);
            invocations.RemoveAll(i => i.owner == b);
        }

        #endregion

        #region instantiate

        internal static Object instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = null;
            build(() =>
            {
                copy = copyTree(source, map);
                if (parent != null)
                    copy.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue)
                    copy.transform.position = position.Value;
                if (rotation.HasValue)
                    copy.transform.rotation = rotation.Value;
                foreach (var pair in map.ToList())
                    if (pair.Key is Component)
                        copySerialized(pair.Key, pair.Value, map);
                pendingActivation.Remove(copy);
                if (!pendingActivation.Contains(copy))
                    pendingActivation.Add(copy);
            });
            return original is GameObject ? copy : map[original];
        }

        static GameObject copyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name + (source.transform.parent == null ? "(Clone)" : string.Empty), source.transform.GetType());
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
            {
                Component cc = (Component)create(c.GetType());
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = copyTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// <summary>Copies what Unity serializes: public fields and [SerializeField] ones, references into the copied tree remapped.</summary>
        static void copySerialized(Object from, Object to, Dictionary<Object, Object> map)
        {
            if (from is Transform ft)
            {
                var tt = (Transform)to;
                tt.localPosition = ft.localPosition;
                tt.localRotation = ft.localRotation;
                tt.localScale = ft.localScale;
                if (ft is RectTransform fr && tt is RectTransform tr)
                {
                    tr.anchorMin = fr.anchorMin;
                    tr.anchorMax = fr.anchorMax;
                    tr.pivot = fr.pivot;
                    tr.sizeDelta = fr.sizeDelta;
                }
                return;
            }
            if (from is Behaviour fb)
                ((Behaviour)to).enabled = fb.enabled;
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (serialized(f))
                        f.SetValue(to, cloneValue(f.GetValue(from), map));
                }
                foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    // The stand-in's own UI data (text, colour, alpha...) is kept in properties.
                    if (t.Assembly == typeof(Engine).Assembly && p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0
                        && p.Name != "name" && p.Name != "tag" && p.Name != "enabled")
                        p.SetValue(to, cloneValue(p.GetValue(from), map));
                }
            }
        }

        static bool serialized(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.FieldType.IsSubclassOf(typeof(Delegate)))
                return false;
            return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
        }

        static object cloneValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType || value is Type)
                return value;
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array arr)
            {
                Array copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    copy.SetValue(cloneValue(arr.GetValue(i), map), i);
                return copy;
            }
            // Dictionaries in serialized fields are cloned into the copy here. Unity does not
            // serialize dictionaries and leaves such a field out of an instantiated copy.
            if (value is IDictionary dict)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(value.GetType());
                foreach (DictionaryEntry e in dict)
                    copy[cloneValue(e.Key, map)] = cloneValue(e.Value, map);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    copy.Add(cloneValue(item, map));
                return copy;
            }
            Type type = value.GetType();
            if (type.IsSerializable && !(value is Delegate) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(type);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (serialized(f)) f.SetValue(copy, cloneValue(f.GetValue(value), map));
                return copy;
            }
            return value;
        }

        #endregion

        #region invoke

        internal static void invoke(MonoBehaviour b, string method, float time, float repeat)
        {
            invocations.Add(new Invocation { owner = b, method = method, at = Time.time + Math.Max(0f, time), repeat = repeat });
        }

        internal static void cancelInvoke(MonoBehaviour b, string method)
        {
            invocations.RemoveAll(i => i.owner == b && (method == null || i.method == method));
        }

        internal static bool isInvoking(MonoBehaviour b, string method)
        {
            return invocations.Any(i => i.owner == b && (method == null || i.method == method));
        }

        #endregion

        #region coroutines

        internal static Coroutine startCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (routine == null)
                return null;
            if (!b.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{b.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = b, routine = routine };
            coroutines.Add(c);
            step(c);
            return c;
        }

        internal static void stopCoroutines(MonoBehaviour b, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == b && which(c)).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static bool ready(Coroutine c)
        {
            if (c.steppedFrame == frameCount)
                return false;
            switch (c.waiting)
            {
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case Coroutine inner: return inner.done;
                case AsyncOperation op: return op.isDone;
                // Any other yielded value resumes at the next frame's coroutine pass, after
                // Update. Unity resumes a WaitForEndOfFrame at the end of the same frame instead.
                default: return true;
            }
        }

        static void step(Coroutine c)
        {
            c.steppedFrame = frameCount;
            bool more = false;
            try
            {
                more = c.owner != null && c.routine.MoveNext();
            }
            catch (Exception e)
            {
                // As in Unity: the error is logged and the coroutine ends.
                Debug.LogException(e);
            }
            if (!more)
            {
                c.done = true;
                coroutines.Remove(c);
                return;
            }
            c.waiting = c.routine.Current;
            if (c.waiting is WaitForSeconds w)
                c.resumeAt = Time.time + w.seconds;
            else if (c.waiting is IEnumerator nested)
                c.waiting = startCoroutine(c.owner, nested);
        }

        #endregion
    }
}
