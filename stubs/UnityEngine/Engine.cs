// Stand-in for the Unity engine's player loop: the live objects, script messages, coroutines, Invoke timers and Destroy.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        class InvokeTimer
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
        }

        static readonly List<GameObject> sObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        static readonly List<InvokeTimer> sInvokes = new List<InvokeTimer>();
        static readonly List<Object> sToDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), Message> sMessages = new Dictionary<(Type, string), Message>();
        internal static readonly ConcurrentQueue<Action> sPosted = new ConcurrentQueue<Action>();
        static bool sLevelLoadPending;
        static bool sInEndOfFrame;
        static float sFixedTime;

        // ---- objects and components ----

        internal static void Register(GameObject go) { sObjects.Add(go); }

        internal static GameObject[] AllObjects() { return sObjects.Where(go => !go.mDestroyed).ToArray(); }

        internal static void AttachComponent(GameObject go, Component component)
        {
            component.mGameObject = go;
            go.mComponents.Add(component);
            if (component is MonoBehaviour mb) sBehaviours.Add(mb);
        }

        /// <summary>Adds the required components first, then the component; a script on an active object gets Awake and OnEnable at once.</summary>
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                Debug.LogError("AddComponent: cannot add " + type + " to " + go.name);
                return null;
            }
            foreach (RequireComponentAttribute required in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
            {
                if (required.requiredType != null && go.GetComponent(required.requiredType) == null) AddComponent(go, required.requiredType);
            }
            var component = (Component)Activator.CreateInstance(type, true);
            AttachComponent(go, component);
            if (component is MonoBehaviour mb && go.activeInHierarchy) Awaken(mb);
            return component;
        }

        static void Awaken(MonoBehaviour mb)
        {
            mb.mAwoken = true;
            CallMessage(mb, "Awake");
            if (!mb.mDestroyed && mb.isActiveAndEnabled) CallMessage(mb, "OnEnable");
        }

        /// <summary>Applies a change to the object's active flag or parent and sends Awake/OnEnable/OnDisable where the hierarchy state changed.</summary>
        internal static void ChangeHierarchy(GameObject go, Action change)
        {
            var before = go.SelfAndDescendants(true).Select(g => (g, g.activeInHierarchy)).ToList();
            change();
            foreach (var (g, was) in before)
            {
                bool now = g.activeInHierarchy;
                if (was == now) continue;
                foreach (var mb in g.mComponents.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb.mDestroyed) continue;
                    if (now)
                    {
                        if (!mb.mAwoken) Awaken(mb);
                        else if (mb.enabled) CallMessage(mb, "OnEnable");
                    }
                    else
                    {
                        if (mb.mAwoken && mb.enabled) CallMessage(mb, "OnDisable");
                        StopCoroutines(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour, bool nowEnabled)
        {
            // Here a script that has been awakened gets OnEnable or OnDisable when its enabled
            // flag changes, even while its object is inactive in the hierarchy. Unity sends these
            // messages only while the object is active.
            if (!(behaviour is MonoBehaviour mb) || !mb.mAwoken) return;
            CallMessage(mb, nowEnabled ? "OnEnable" : "OnDisable");
        }

        // ---- destroy ----

        internal static void Destroy(Object obj)
        {
            if (obj == null || sToDestroy.Contains(obj)) return;
            sToDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                DestroyTree(go);
                go.transform.DetachFromParent();
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component component)
            {
                DestroyComponent(component, component.gameObject.activeInHierarchy);
                component.gameObject.mComponents.Remove(component);
            }
            else
            {
                obj.mDestroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (var component in go.mComponents.ToArray()) DestroyComponent(component, active);
            foreach (var child in go.transform.Children.ToArray()) DestroyTree(child.gameObject);
            go.mDestroyed = true;
            sObjects.Remove(go);
        }

        static void DestroyComponent(Component component, bool active)
        {
            if (component is MonoBehaviour mb)
            {
                if (mb.mAwoken)
                {
                    if (active && mb.enabled) CallMessage(mb, "OnDisable");
                    CallMessage(mb, "OnDestroy");
                }
                StopCoroutines(mb);
                CancelInvoke(mb, null);
                sBehaviours.Remove(mb);
            }
            component.mDestroyed = true;
        }

        internal static void Keep(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Passing a child object, or a component on a child, marks its whole root tree as kept
            // in this stub. Unity keeps only root objects and components on them, and warns about
            // any other.
            if (go != null) go.transform.root.gameObject.mKept = true;
        }

        /// <summary>
        /// This only arranges for the unkept root objects to be destroyed at the end of the frame
        /// in RunDestroys. Unlike a Unity level load, no objects of a new scene are created.
        /// </summary>
        internal static void LoadLevel() { sLevelLoadPending = true; }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var clone = CloneTree(source, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            clone.transform.localPosition = position ?? source.transform.position;
            clone.transform.localRotation = rotation ?? source.transform.rotation;

            if (clone.activeInHierarchy)
            {
                foreach (var g in clone.SelfAndDescendants(false).ToArray())
                {
                    foreach (var mb in g.mComponents.OfType<MonoBehaviour>().ToArray())
                    {
                        if (!mb.mAwoken && !mb.mDestroyed && g.activeInHierarchy) Awaken(mb);
                    }
                }
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.mActiveSelf = source.mActiveSelf;
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.hideFlags = source.hideFlags;
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;
            foreach (var component in source.mComponents)
            {
                if (component is Transform || component.mDestroyed) continue;
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                AttachComponent(clone, copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.Children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.AttachTo(clone.transform);
            }
            return clone;
        }

        /// <summary>
        /// Copies what the engine would keep of a component: for scripts the public and [SerializeField]
        /// fields, for the stand-in's own components all fields; values, strings and object references
        /// (pointed at their clones), arrays and lists copied; other references are shared only when
        /// their class is [Serializable].
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                bool own = type.Assembly == typeof(Engine).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!own && !field.IsPublic && !field.IsDefined(typeof(SerializeFieldAttribute), false)) continue;
                    object value = field.GetValue(from);
                    if (TryCopyValue(field.FieldType, value, map, out object copy)) field.SetValue(to, copy);
                }
            }
        }

        static bool TryCopyValue(Type type, object value, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            if (value == null) return typeof(Object).IsAssignableFrom(type) || type == typeof(string);
            if (value is Object obj)
            {
                if (map.TryGetValue(obj, out Object mapped)) copy = mapped;
                return true;
            }
            if (type.IsValueType || value is string) return true;
            if (value is Array array)
            {
                var elementType = array.GetType().GetElementType();
                var newArray = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (TryCopyValue(elementType, array.GetValue(i), map, out object element)) newArray.SetValue(element, i);
                }
                copy = newArray;
                return true;
            }
            var valueType = value.GetType();
            if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
            {
                var elementType = valueType.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(valueType);
                foreach (var item in (IList)value)
                {
                    list.Add(TryCopyValue(elementType, item, map, out object element) ? element : null);
                }
                copy = list;
                return true;
            }
            // A [Serializable] class instance ends up shared between the original and the clone
            // here. Unity serializes such fields by value, so each clone gets its own copy.
            return valueType.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(valueType);
        }

        // ---- messages by name ----

        /// <summary>A script's methods of one name: the parameterless one and those taking one value, the most derived first.</summary>
        class Message
        {
            public MethodInfo NoArgument;
            public readonly List<MethodInfo> OneArgument = new List<MethodInfo>();
        }

        static Message FindMessage(Type type, string name)
        {
            lock (sMessages)
            {
                if (sMessages.TryGetValue((type, name), out Message found)) return found;
                found = new Message();
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || m.ContainsGenericParameters) continue;
                        int count = m.GetParameters().Length;
                        if (count == 0 && found.NoArgument == null) found.NoArgument = m;
                        else if (count == 1) found.OneArgument.Add(m);
                    }
                }
                sMessages[(type, name)] = found;
                return found;
            }
        }

        /// <summary>Calls the script's parameterless method of that name, if it has one; an exception is logged, as the engine does.</summary>
        internal static object CallMessage(MonoBehaviour mb, string name)
        {
            var method = FindMessage(mb.GetType(), name).NoArgument;
            return method == null ? null : Call(mb, method, null);
        }

        /// <summary>
        /// Calls the method of that name, handing on the value to one that takes a parameter (a value
        /// prefers such a method, no value the parameterless one); false when the script has neither.
        /// </summary>
        internal static bool CallMethod(MonoBehaviour mb, string name, object value)
        {
            var message = FindMessage(mb.GetType(), name);
            var withValue = message.OneArgument.FirstOrDefault(m => value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (value != null && withValue != null) Call(mb, withValue, new[] { value });
            else if (message.NoArgument != null) Call(mb, message.NoArgument, null);
            else if (withValue != null) Call(mb, withValue, new[] { value });
            else return false;
            return true;
        }

        static object Call(MonoBehaviour mb, MethodInfo method, object[] args)
        {
            try
            {
                object result = method.Invoke(mb, args);
                if (result is IEnumerator routine && method.ReturnType == typeof(IEnumerator) && method.Name == "Start") StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name = null)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine) { mName = name };
            sCoroutines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Runs the routine until it yields something to wait for, or ends; a yielded IEnumerator runs nested.</summary>
        static void Step(Coroutine co)
        {
            while (!co.mDone)
            {
                var top = co.mStack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.mDone) return;
                if (!more)
                {
                    co.mStack.Pop();
                    if (co.mStack.Count == 0) Finish(co);
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.mStack.Push(nested);
                    continue;
                }
                co.mWaitFor = yielded;
                co.mResumeFrame = Time.frameCount + (yielded is WaitForEndOfFrame && !sInEndOfFrame ? 0 : 1);
                if (yielded is WaitForSeconds wait) co.mResumeTime = Time.time + wait.mSeconds;
                return;
            }
        }

        static bool IsReady(Coroutine co, bool endOfFrame)
        {
            if (co.mDone || Time.frameCount < co.mResumeFrame) return false;
            switch (co.mWaitFor)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= co.mResumeTime;
                case WWW www: return !endOfFrame && www.isDone;
                case AsyncOperation operation: return !endOfFrame && operation.isDone;
                case Coroutine other: return !endOfFrame && other.mDone;
                // WaitForFixedUpdate falls into this default, so it resumes like yield null after
                // Update. In Unity it resumes after a fixed step.
                default: return !endOfFrame;
            }
        }

        static void Finish(Coroutine co)
        {
            co.mDone = true;
            sCoroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name = null)
        {
            foreach (var co in sCoroutines.Where(c => c.mOwner == (object)owner && (name == null || c.mName == name)).ToArray()) Finish(co);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            sInEndOfFrame = endOfFrame;
            foreach (var co in sCoroutines.ToArray())
            {
                if (IsReady(co, endOfFrame)) Step(co);
            }
            sInEndOfFrame = false;
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            sInvokes.Add(new InvokeTimer { Owner = owner, Method = method, Due = Time.time + delay, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            sInvokes.RemoveAll(t => t.Owner == (object)owner && (method == null || t.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return sInvokes.Any(t => t.Owner == (object)owner && (method == null || t.Method == method));
        }

        static void RunInvokes()
        {
            foreach (var timer in sInvokes.ToArray())
            {
                if (!sInvokes.Contains(timer) || Time.time < timer.Due) continue;
                if (timer.Repeat < 0f) sInvokes.Remove(timer);
                else timer.Due = Math.Max(timer.Due + timer.Repeat, Time.time + 1e-6f);
                var method = FindMessage(timer.Owner.GetType(), timer.Method).NoArgument;
                if (method != null) Call(timer.Owner, method, null);
                else
                {
                    Debug.LogError("Trying to Invoke method: " + timer.Owner.GetType().Name + "." + timer.Method + " couldn't be called.");
                }
            }
        }

        // ---- the frame ----

        static void RunScripts(string message)
        {
            foreach (var mb in sBehaviours.ToArray())
            {
                if (mb.mStarted && !mb.mDestroyed && mb.isActiveAndEnabled) CallMessage(mb, message);
            }
        }

        static void RunStarts()
        {
            // Scripts added by a Start get theirs in the same frame, before the first Update.
            for (int pass = 0; pass < 100; pass++)
            {
                var pending = sBehaviours.Where(mb => !mb.mStarted && mb.mAwoken && !mb.mDestroyed && mb.isActiveAndEnabled).ToArray();
                if (pending.Length == 0) return;
                foreach (var mb in pending)
                {
                    if (mb.mStarted || mb.mDestroyed || !mb.isActiveAndEnabled) continue;
                    mb.mStarted = true;
                    CallMessage(mb, "Start");
                }
            }
        }

        static void RunPosted()
        {
            int count = sPosted.Count;
            for (int i = 0; i < count && sPosted.TryDequeue(out Action action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static void RunFixedUpdates()
        {
            float frameDelta = Time.deltaTime;
            sFixedTime += frameDelta;
            float step = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : frameDelta;
            Time.deltaTime = step;
            while (sFixedTime >= step && step > 0f)
            {
                sFixedTime -= step;
                RunScripts("FixedUpdate");
            }
            Time.deltaTime = frameDelta;
        }

        static void RunDestroys()
        {
            foreach (var obj in sToDestroy.ToArray())
            {
                sToDestroy.Remove(obj);
                DestroyNow(obj);
            }
            if (sLevelLoadPending)
            {
                sLevelLoadPending = false;
                foreach (var go in AllObjects())
                {
                    if (!go.mDestroyed && go.transform.parent == null && !go.mKept) DestroyNow(go);
                }
            }
        }

        internal static void RunFrame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            // This advances only by the delta passed in, while Unity's realtimeSinceStartup reads
            // the real clock. Time.deltaTime is also not capped at a maximum, as it is in Unity.
            Time.realtimeSinceStartup += deltaTime;

            RunPosted();
            RunStarts();
            RunScripts("Update");
            // FixedUpdate runs here after Update, while Unity runs its fixed steps before Update
            // in a frame. The number of fixed steps in one frame is also not limited by a maximum
            // delta, as it is in Unity.
            RunFixedUpdates();
            RunCoroutines(false);
            RunInvokes();
            RunScripts("LateUpdate");
            RunCoroutines(true);
            RunDestroys();
        }

        /// <summary>Destroys every object at once (with OnDisable/OnDestroy) and forgets all pending work.</summary>
        internal static void Reset()
        {
            foreach (var go in AllObjects())
            {
                if (!go.mDestroyed && go.transform.parent == null) DestroyNow(go);
            }
            sObjects.Clear();
            sBehaviours.Clear();
            sCoroutines.Clear();
            sInvokes.Clear();
            sToDestroy.Clear();
            while (sPosted.TryDequeue(out _)) { }
            sLevelLoadPending = false;
            sInEndOfFrame = false;
            sFixedTime = 0f;
        }
    }
}
