// Stand-in for the Unity engine's player loop and object registry: component creation, activation, the messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), delayed Destroy, and EngineLoop for the host.
// Quitting and leaving a scene destroy objects as the engine does; the scene that follows is the game's to build.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // One frame: time, input, Start, Update, LateUpdate, pending destroys, canvases, end of input frame.
        public static void RunFrame()
        {
            Time.Advance();
            Input.BeginFrame();
            var list = Engine.SortedBehaviours();
            foreach (var mb in list)
                if (!mb.m_Destroyed && !mb.m_Started && mb.m_Awoken && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Engine.Send(mb, Engine.Msg.Start);
                }
            foreach (var mb in list)
            {
                if (mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                if (!mb.m_Started) { mb.m_Started = true; Engine.Send(mb, Engine.Msg.Start); }
                if (!mb.m_Destroyed && mb.isActiveAndEnabled) Engine.Send(mb, Engine.Msg.Update);
            }
            foreach (var mb in list)
                if (!mb.m_Destroyed && mb.m_Started && mb.isActiveAndEnabled) Engine.Send(mb, Engine.Msg.LateUpdate);
            Engine.ProcessDestroys();
            Canvas.ForceUpdateCanvases();
            Input.EndFrame();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        /// <summary>What loading another scene does to this one: every root object not kept by DontDestroyOnLoad is destroyed.</summary>
        public static void LeaveScene()
        {
            foreach (var t in new List<Transform>(Engine.Roots))
                if (!t.m_GameObject.m_KeptOnLoad) Engine.DestroyNow(t.m_GameObject);
        }

        // For tests: destroys every object now and resets Time, Input, Screen (1920x1080) and Cursor.
        public static void Reset()
        {
            Application.Quit();
            Engine.Clear();
            Time.Reset();
            Input.Reset();
            Screen.SetResolution(1920, 1080, true);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    internal static class Engine
    {
        /// <summary>
        /// Only these seven parameterless messages are ever sent; Unity also calls FixedUpdate,
        /// OnApplicationQuit and other messages that this stub never sends.
        /// </summary>
        internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy }
        private static readonly string[] MsgNames = Enum.GetNames(typeof(Msg));
        private static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();
        private static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<(Object obj, float due)> pending = new List<(Object, float)>();
        internal static readonly List<Transform> Roots = new List<Transform>();
        private static long seq;

        internal static void RegisterGameObject(GameObject go) => gameObjects.Add(go);

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (var go in gameObjects.ToArray()) if (!go.m_Destroyed) yield return go;
        }

        internal static List<Object> Find(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (var go in AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            return result;
        }

        internal static void Clear()
        {
            behaviours.Clear();
            gameObjects.Clear();
            pending.Clear();
            Roots.Clear();
        }

        internal static void AttachTransform(GameObject go, Transform t)
        {
            t.m_GameObject = go;
            go.m_Transform = t;
            go.m_Components.Insert(0, t);
            Roots.Add(t);
        }

        // Moves t under p (null = root) at index (-1 = last).
        internal static void Link(Transform t, Transform p, int index)
        {
            (t.m_Parent != null ? t.m_Parent.m_Children : Roots).Remove(t);
            t.m_Parent = p;
            var list = p != null ? p.m_Children : Roots;
            if (index < 0 || index > list.Count) list.Add(t); else list.Insert(index, t);
        }

        internal static Component AddComponent(GameObject go, Type type, bool runMessages)
        {
            if (go.m_Destroyed || type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add " + type + " to " + go?.name);
                return null;
            }
            if (type == typeof(RectTransform)) return MakeRectTransform(go);
            if (typeof(Transform).IsAssignableFrom(type)) return go.m_Transform;
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null) return null;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && go.GetComponent(req) == null) AddComponent(go, req, runMessages);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            if (runMessages && go.activeInHierarchy && c is MonoBehaviour mb) Wake(mb);
            return c;
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb)
            {
                mb.m_Seq = ++seq;
                behaviours.Add(mb);
            }
            c.OnAttached();
        }

        // A GameObject's plain Transform is replaced by a RectTransform in place (same parent, children, sibling index).
        internal static RectTransform MakeRectTransform(GameObject go)
        {
            var old = go.m_Transform;
            if (old is RectTransform r) return r;
            var rt = new RectTransform { m_GameObject = go, m_LocalRotation = old.m_LocalRotation, m_LocalScale = old.m_LocalScale };
            var siblings = old.Siblings;
            siblings[siblings.IndexOf(old)] = rt;
            rt.m_Parent = old.m_Parent;
            foreach (var child in old.m_Children) { child.m_Parent = rt; rt.m_Children.Add(child); }
            old.m_Children.Clear();
            rt.localPosition = old.m_LocalPosition;
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            old.m_Destroyed = true;
            foreach (var c in go.m_Components) if (c is Canvas canvas) rt.m_Canvas = canvas;
            return rt;
        }

        // Awake (once) then OnEnable when enabled, for a behaviour whose GameObject is active in the hierarchy.
        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, Msg.Awake);
            }
            if (!mb.m_Destroyed && mb.m_Enabled && !mb.m_EnabledState && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_EnabledState = true;
                Send(mb, Msg.OnEnable);
            }
        }

        private static void Sleep(MonoBehaviour mb)
        {
            if (!mb.m_EnabledState) return;
            mb.m_EnabledState = false;
            Send(mb, Msg.OnDisable);
        }

        // The GameObject has just become active in the hierarchy: wakes it and its active children, parents first.
        internal static void Activate(GameObject go)
        {
            if (go.m_Destroyed || !go.m_ActiveSelf || !go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed) Wake(mb);
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) Activate(child.m_GameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed) Sleep(mb);
            foreach (var child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) Deactivate(child.m_GameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled) Wake(mb);
            else Sleep(mb);
        }

        internal static void ScheduleDestroy(Object obj, float t) => pending.Add((obj, Time.time + Math.Max(0f, t)));

        internal static void ProcessDestroys()
        {
            for (int i = 0; i < pending.Count; i++)
            {
                if (pending[i].due > Time.time + 1e-4f) continue;
                var obj = pending[i].obj;
                pending.RemoveAt(i--);
                if (!obj.m_Destroyed) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Collect(go, all);
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb) Sleep(mb);
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        Kill(c);
                foreach (var g in all) g.m_Destroyed = true;
                var t = go.m_Transform;
                (t.m_Parent != null ? t.m_Parent.m_Children : Roots).Remove(t);
                gameObjects.RemoveAll(g => g.m_Destroyed);
                behaviours.RemoveAll(b => b.m_Destroyed);
            }
            else if (obj is Transform tr)
            {
                Debug.LogError("Destroying the Transform of " + tr.name + " is not allowed; destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) Sleep(mb);
                Kill(c);
                c.m_GameObject?.m_Components.Remove(c);
                behaviours.Remove(c as MonoBehaviour);
            }
            else obj.m_Destroyed = true;
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.m_Transform.m_Children) Collect(child.m_GameObject, all);
        }

        private static void Kill(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb && mb.m_Awoken) Send(mb, Msg.OnDestroy);
            c.m_Destroyed = true;
            c.OnDetached();
        }

        internal static List<MonoBehaviour> SortedBehaviours()
        {
            behaviours.RemoveAll(b => b.m_Destroyed);
            var list = new List<MonoBehaviour>(behaviours);
            list.Sort((a, b) =>
            {
                int c = Order(a.GetType()).CompareTo(Order(b.GetType()));
                // Behaviours with equal execution order run in creation order here, an order that
                // Unity does not guarantee.
                return c != 0 ? c : a.m_Seq.CompareTo(b.m_Seq);
            });
            return list;
        }

        private static int Order(Type t)
        {
            if (!orders.TryGetValue(t, out int o))
            {
                var a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
                orders[t] = o = a?.order ?? 0;
            }
            return o;
        }

        internal static void Send(MonoBehaviour mb, Msg msg)
        {
            var type = mb.GetType();
            if (!messages.TryGetValue(type, out var methods))
            {
                methods = new MethodInfo[MsgNames.Length];
                for (int i = 0; i < MsgNames.Length; i++)
                    for (var t = type; t != null && t != typeof(MonoBehaviour) && methods[i] == null; t = t.BaseType)
                        methods[i] = t.GetMethod(MsgNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[type] = methods;
            }
            var m = methods[(int)msg];
            if (m == null) return;
            // A Start declared to return IEnumerator is invoked but its enumerator is dropped, so
            // none of its body runs, whereas Unity would run it as a coroutine.
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e)
            {
                // A throwing message is printed with Console.WriteLine rather than passed through
                // Debug.LogException, and the frame goes on with the other behaviours.
                Console.WriteLine("Exception in " + type.Name + "." + msg + ": " + e.InnerException);
            }
        }
    }
}
