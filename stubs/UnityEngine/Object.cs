// Stands in for the Unity engine, written for this game: the base object with Unity's null rules
// (a destroyed object equals null and is false as a bool) and end-of-frame Destroy.
namespace UnityEngine
{
    [System.Flags]
    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c && c.owner != null ? c.owner.name : objectName;
            set { if (this is Component c && c.owner != null) c.owner.name = value; else objectName = value ?? ""; }
        }
        public HideFlags hideFlags { get; set; }

        /// <summary>Destroys at the end of the current frame (GameObjects with their children and components).</summary>
        public static void Destroy(Object obj) { if (obj != null) EngineHost.QueueDestroy(obj); }

        /// <summary>First component of type T on an active GameObject, or null.</summary>
        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var go in EngineHost.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T g) return g;
                foreach (var c in go.components) if (c is T t && !c.destroyed) return t;
            }
            return null;
        }

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b)
        {
            bool deadA = Dead(a), deadB = Dead(b);
            if (deadA || deadB) return deadA && deadB;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";
    }
}
