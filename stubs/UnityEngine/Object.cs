// Stand-in for the engine's object model (the engine is not rebuilt): objects, game objects, components, transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string mName;
        internal bool destroyed;

        public virtual string name { get { return mName; } set { mName = value; } }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        // A destroyed object equals null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object o) { return base.Equals(o); }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name; }

        public static void Destroy(Object o)
        {
            // Unity's Destroy waits until the end of the current frame. This stub destroys at
            // once, so OnDisable and OnDestroy run during this call.
            DestroyImmediate(o);
        }

        public static void DestroyImmediate(Object o)
        {
            if (!o) { return; }
            GameObject g = o as GameObject;
            Component c = o as Component;
            if (g != null) { EngineHost.Kill(g); }
            else if (c != null && !(c is Transform)) { EngineHost.Kill(c); }
            else if (c == null) { o.destroyed = true; }
        }

        // Copies the whole object with its components and children; references inside the copy are
        // mapped to the copy. The clone is a root of the scene.
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject g = original as GameObject ?? (original is Component ? ((Component)(Object)original).gameObject : null);
            // Unity copies any Object it is given. Here anything that is neither a game object nor
            // a component comes back as the same instance, not a copy.
            if (g == null) { return original; }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = Clone(g, map);
            foreach (KeyValuePair<Object, Object> e in map)
            {
                if (e.Key is Component && !(e.Key is Transform))
                {
                    // Unity copies every serialized field, including private ones marked for
                    // serialization. Here only public instance fields are copied, and all other
                    // fields of the new components keep the values their constructor gave.
                    foreach (FieldInfo f in e.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    {
                        f.SetValue(e.Value, Remap(f.GetValue(e.Key), map));
                    }
                    if (e.Key is Behaviour) { ((Behaviour)e.Value).enabled = ((Behaviour)e.Key).enabled; }
                }
            }
            if (copy.activeInHierarchy) { EngineHost.Activated(copy, true); }
            return (T)map[original];
        }

        static GameObject Clone(GameObject g, Dictionary<Object, Object> map)
        {
            // Unity names the root copy with "(Clone)" appended. Here every copied object keeps
            // the original's name.
            GameObject c = new GameObject(g.name);
            c.SetActive(g.activeSelf);
            c.transform.localPosition = g.transform.localPosition;
            c.transform.localScale = g.transform.localScale;
            map[g] = c;
            map[g.transform] = c.transform;
            foreach (Component x in g.components)
            {
                if (!(x is Transform)) { map[x] = EngineHost.Create(c, x.GetType()); }
            }
            foreach (Transform t in g.transform.children)
            {
                Clone(t.gameObject, map).transform.parent = c.transform;
            }
            return c;
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object;
            if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Array a = v as Array;
            if (a != null)
            {
                Array r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { r.SetValue(Remap(a.GetValue(i), map), i); }
                return r;
            }
            IList l = v as IList;
            if (l != null && v.GetType().IsGenericType)
            {
                IList r = (IList)Activator.CreateInstance(v.GetType());
                foreach (object x in l) { r.Add(Remap(x, map)); }
                return r;
            }
            return v;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        // A loaded prefab: kept outside the scene, so nothing of it runs or shows.
        internal bool prefab;
        bool mActive = true;

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            EngineHost.objects.Add(this);
        }

        public bool activeSelf { get { return mActive; } }

        public bool activeInHierarchy
        {
            get { return mActive && !destroyed && (transform.parent != null ? transform.parent.gameObject.activeInHierarchy : !prefab); }
        }

        internal bool InScene
        {
            get { return !destroyed && (transform.parent != null ? transform.parent.gameObject.InScene : !prefab); }
        }

        public void SetActive(bool value)
        {
            if (value == mActive) { return; }
            bool was = activeInHierarchy;
            mActive = value;
            if (was != activeInHierarchy) { EngineHost.Activated(this, !was); }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            return EngineHost.Add(this, type, null);
        }

        // The scene would have held the component: a missing one is added.
        public T GetComponent<T>() where T : Component
        {
            // Unity returns null for a missing component. Here one is added instead, unless T is
            // abstract.
            return (T)(Find(typeof(T)) ?? (typeof(T).IsAbstract ? null : AddComponent(typeof(T))));
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive) where T : Component
        {
            if (!includeInactive && !activeInHierarchy) { return; }
            foreach (Component c in components)
            {
                if (c is T) { list.Add((T)c); }
            }
            foreach (Transform t in transform.children) { t.gameObject.Collect(list, includeInactive); }
        }

        internal Component Find(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) { return c; }
            }
            return null;
        }
    }

    public abstract class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        // Searches this object and its parents; when none has it, it is added here.
        public T GetComponentInParent<T>() where T : Component
        {
            // Unity returns null when neither this object nor any parent has the component, and by
            // default it skips inactive objects. Here activity is not checked.
            return (T)EngineHost.FindInParents(transform, typeof(T)) ?? GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        bool mEnabled = true;
        internal bool awoken;
        internal bool started;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) { return; }
                mEnabled = value;
                if (awoken && gameObject.activeInHierarchy) { EngineHost.Send(this, value ? "OnEnable" : "OnDisable"); }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine, owner = this };
            EngineHost.routines.Add(c);
            EngineHost.Step(c);
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineHost.routines)
            {
                if (c.owner == this) { c.done = true; }
            }
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object wait;
        internal int frame;
        internal float until;
        internal bool done;
    }

    public class Transform : Component, IEnumerable
    {
        Transform mParent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return mParent; } set { SetParent(value); } }

        public int childCount { get { return children.Count; } }

        /// <summary>
        /// Unity's SetParent and its parent setter keep the world position by changing
        /// localPosition. Here localPosition stays as it was, so the child moves with its new
        /// parent.
        /// </summary>
        public void SetParent(Transform p)
        {
            if (mParent != null) { mParent.children.Remove(this); }
            mParent = p;
            if (p != null) { p.children.Add(this); }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string n in path.Split('/'))
            {
                t = t.children.Find(c => c.name == n);
                if (t == null) { return null; }
            }
            return t;
        }

        public Transform FindChild(string path)
        {
            return Find(path);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }
}
