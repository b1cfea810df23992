// Stands in for UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour and the SerializeField/RequireComponent attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class Object
    {
        string m_Name = "";
        bool m_Destroyed;

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value; }
        internal bool destroyed { get { return m_Destroyed; } }

        static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public override bool Equals(object other) { return (other == null || other is Object) && this == (Object)other; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) PlayerLoop.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            // This stub marks the root of the target's hierarchy, so passing a child keeps its
            // whole root alive. Unity only accepts root objects and warns when given a child.
            if (go != null) go.transform.root.gameObject.m_KeepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, t => { t.position = position; t.rotation = rotation; });
        }

        internal Object CloneRaw() { var o = (Object)MemberwiseClone(); o.m_Destroyed = false; return o; }

        internal virtual void DestroyNow() { m_Destroyed = true; }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_KeepOnLoad, m_Destroying;
        internal static List<GameObject> s_All = new List<GameObject>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            s_All.Add(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// This stub accepts any string as a tag, unlike Unity, which throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get { var p = transform.parent; return m_ActiveSelf && !destroyed && (p == null || p.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Refresh();
        }

        internal T Attach<T>(T c) where T : Component { c.m_GameObject = this; m_Components.Add(c); return c; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = AddRaw(type);
            var mb = c as MonoBehaviour;
            if (mb != null) mb.UpdateState();
            return c;
        }

        /// <summary>Adds a component without sending messages; a clone's fields are copied afterwards instead.</summary>
        internal Component AddRaw(Type type, bool forClone = false)
        {
            if (!forClone)
                foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                    if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (!forClone) Cloner.FillNulls(c, 0);
            var m = c as MonoBehaviour;
            if (m != null) MonoBehaviour.s_All.Add(m);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components) if (c is T) list.Add((T)(object)c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            var c = GetComponent(typeof(T));
            if (c != null) return (T)(object)c;
            foreach (var child in transform.m_Children)
            {
                var r = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default(T);
        }

        /// <summary>Sends Awake/OnEnable/OnDisable to the behaviours of this hierarchy whose state changed.</summary>
        internal void Refresh()
        {
            foreach (var c in m_Components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null) mb.UpdateState();
            }
            foreach (var child in transform.m_Children.ToArray()) child.gameObject.Refresh();
        }

        internal override void DestroyNow()
        {
            if (m_Destroying) return;
            m_Destroying = true;
            var all = new List<GameObject>();
            Collect(all);
            foreach (var go in all)
                foreach (var c in go.m_Components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null && mb.m_On) { mb.m_On = false; mb.Send("OnDisable"); }
                }
            foreach (var go in all)
            {
                go.m_Destroying = true;
                // Behaviours first, so that OnDestroy still finds the object's other components.
                foreach (var c in go.m_Components.OrderBy(c => c is MonoBehaviour ? 0 : 1).ToArray()) c.DestroyNow();
                go.MarkDestroyed();
                s_All.Remove(go);
            }
            transform.SetParentRaw(null);
        }

        void MarkDestroyed() { base.DestroyNow(); }

        void Collect(List<GameObject> all)
        {
            all.Add(this);
            foreach (var child in transform.m_Children) child.gameObject.Collect(all);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        internal override string GetName() { return m_GameObject.name; }
        internal override void SetName(string value) { m_GameObject.name = value; }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform destroys its whole GameObject in this stub. Unity refuses
            // with an error and asks for the game object to be destroyed instead.
            if (this is Transform && !m_GameObject.m_Destroying) { m_GameObject.DestroyNow(); return; }
            base.DestroyNow();
            if (!m_GameObject.m_Destroying) m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                var mb = this as MonoBehaviour;
                if (mb != null) mb.UpdateState();
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal static List<MonoBehaviour> s_All = new List<MonoBehaviour>();
        static Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal bool m_Awoken, m_Started, m_On;

        internal void UpdateState()
        {
            if (destroyed) return;
            bool active = gameObject.activeInHierarchy;
            if (active && !m_Awoken) { m_Awoken = true; Send("Awake"); }
            bool on = !destroyed && enabled && gameObject.activeInHierarchy;
            if (on && !m_On) { m_On = true; Send("OnEnable"); }
            else if (!on && m_On) { m_On = false; Send("OnDisable"); }
            if (!gameObject.activeInHierarchy) PlayerLoop.StopCoroutines(this);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (m_On) { m_On = false; Send("OnDisable"); }
            if (m_Awoken) Send("OnDestroy");
            s_All.Remove(this);
            PlayerLoop.StopCoroutines(this);
            base.DestroyNow();
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!s_Methods.TryGetValue(type, out byName)) s_Methods[type] = byName = new Dictionary<string, MethodInfo>();
            MethodInfo m;
            if (byName.TryGetValue(name, out m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsAbstract) { m = mi; break; }
            return byName[name] = m;
        }

        /// <summary>Calls a message method by name as the engine does; an exception is logged and swallowed.</summary>
        internal void Send(string message, object arg = null)
        {
            var m = FindMethod(GetType(), message);
            if (m == null) return;
            try
            {
                var args = m.GetParameters().Length == 0 ? null : new object[] { arg };
                var r = m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
                var routine = r as IEnumerator;
                if (routine != null) StartCoroutine(routine);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine);
        }

        public void Invoke(string methodName, float time) { PlayerLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoop.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { PlayerLoop.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { PlayerLoop.CancelInvoke(this, methodName); }
    }
}
