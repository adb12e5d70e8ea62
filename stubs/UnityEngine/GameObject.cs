// Stands in for the Unity engine, written for this game: GameObjects holding components, active
// state, and the MonoBehaviour messages Awake/OnEnable/OnDisable sent as Unity sends them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        public Component() { owner = GameObject.constructingOwner; }
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set { if (isEnabled == value) return; isEnabled = value; Sync(); }
        }
        public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;
        internal virtual void Sync() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started, dying;

        /// <summary>
        /// Sends Awake the first time the object is active, then OnEnable/OnDisable whenever
        /// "enabled and active in hierarchy" changes.
        /// </summary>
        internal override void Sync()
        {
            if (destroyed || dying || owner == null) return;
            if (!awoken)
            {
                if (!owner.activeInHierarchy) return;
                awoken = true;
                EngineHost.Send(this, "Awake");
                if (destroyed || dying) return;
            }
            bool should = enabled && owner.activeInHierarchy;
            if (should == live) return;
            live = should;
            EngineHost.Send(this, should ? "OnEnable" : "OnDisable");
        }
    }

    public sealed class GameObject : Object
    {
        internal static GameObject constructingOwner;
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = typeof(Transform);
            if (components != null)
                foreach (var t in components) if (typeof(Transform).IsAssignableFrom(t)) transformType = t;
            transform = (Transform)Create(transformType);
            this.components.Add(transform);
            EngineHost.objects.Add(this);
            if (components != null)
                foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        Component Create(Type type)
        {
            var previous = constructingOwner;
            constructingOwner = this;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.owner = this;
                return c;
            }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
            finally { constructingOwner = previous; }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                // Adding a RectTransform replaces the plain Transform, keeping pose and hierarchy.
                if (componentType.IsInstanceOfType(transform)) return transform;
                var replacement = (Transform)Create(componentType);
                replacement.TakeOver(transform);
                components[0] = replacement;
                transform.destroyed = true;
                transform = replacement;
                return replacement;
            }
            // UI components live on a RectTransform, as their RequireComponent asks in Unity.
            if (typeof(UI.Graphic).IsAssignableFrom(componentType) || componentType == typeof(Canvas)) AddComponent(typeof(RectTransform));
            var c = Create(componentType);
            components.Add(c);
            if (c is MonoBehaviour m)
            {
                EngineHost.behaviours.Add(m);
                EngineHost.pendingStart.Add(m);
                m.Sync();
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return default(T);
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }
        /// <summary>Depth first from this object; inactive objects are skipped unless includeInactive.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(GetComponents<T>());
            foreach (var child in transform.children) child.gameObject.Collect(list, includeInactive);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineHost.SyncTree(this);
        }

        /// <summary>A primitive with a MeshFilter (an empty mesh named after the type: nothing reads its data), a MeshRenderer and a BoxCollider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            // Every primitive gets a BoxCollider in this stub, whatever its type; Unity gives a
            // Sphere a SphereCollider, a Capsule or Cylinder a CapsuleCollider, and a Plane or
            // Quad a MeshCollider.
            go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
