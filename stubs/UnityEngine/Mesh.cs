// Stands in for the Unity engine, written for this game: Mesh keeping the data it is given (the course
// code reads vertices and triangles back), Material property storage, and Shader.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt32 = 1 }
}

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        int[] tris = new int[0];

        public Rendering.IndexFormat indexFormat { get; set; }
        // Arrays are copied in and out, as Unity does.
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = Copy(value); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = Copy(value); }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = Copy(value); }
        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        /// <summary>Only submesh 0 exists in this game's meshes.</summary>
        public void SetTriangles(List<int> triangles, int submesh)
        {
            if (submesh != 0) throw new ArgumentOutOfRangeException(nameof(submesh), "Failed setting triangles. Submesh index is out of bounds.");
            tris = triangles.ToArray();
        }
        // Normals only serve lighting and bounds culling, and nothing is rendered here.
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        public bool isSupported => true;
        /// <summary>Every name finds a shader here: there is no GPU to lack one.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!found.TryGetValue(name, out Shader s) || !s) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
        }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            shader = source.shader; name = source.name;
            foreach (var pair in source.properties) properties[pair.Key] = pair.Value;
        }

        T Get<T>(string key, T fallback) => properties.TryGetValue(key, out object v) && v is T t ? t : fallback;
        public Color color { get => Get("_Color", Color.white); set => properties["_Color"] = value; }
        public Texture mainTexture { get => Get<Texture>("_MainTex", null); set => properties["_MainTex"] = value; }
        public Vector2 mainTextureScale { get => Get("_MainTex_ST", Vector2.one); set => properties["_MainTex_ST"] = value; }
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
    }
}
