// Stands in for the Unity engine, written for this game: Resources.Load from the "Resources" folder next
// to the program (paths without extension, matched case-insensitively, the same object on every load)
// and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        /// <summary>The file's text, read as UTF-8 (a byte-order mark is dropped).</summary>
        public string text { get; internal set; } = "";
    }

    public static class Resources
    {
        static readonly string[] TextExtensions = { ".json", ".txt" };
        static readonly string[] ImageExtensions = { ".png" };
        static readonly string[] AudioExtensions = { ".wav" };
        static Dictionary<string, List<string>> index;
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Forgets loaded assets and rescans the folder (engine start).</summary>
        internal static void Reset() { index = null; loaded.Clear(); }

        /// <summary>The asset at path (no extension) of type T, or null when there is none.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (path == null) return null;
            string key = path.Replace('\\', '/').Trim('/').ToLowerInvariant();
            if (index == null) BuildIndex();
            if (!index.TryGetValue(key, out List<string> files)) return null;
            foreach (string file in files)
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                Type kind = Array.IndexOf(TextExtensions, ext) >= 0 ? typeof(TextAsset)
                    : Array.IndexOf(ImageExtensions, ext) >= 0 ? typeof(Texture2D)
                    : Array.IndexOf(AudioExtensions, ext) >= 0 ? typeof(AudioClip)
                    : ext == ".shader" ? typeof(Shader) : ext == ".mat" ? typeof(Material) : null;
                if (kind == null) continue;
                if (!typeof(T).IsAssignableFrom(kind)) continue;
                if (loaded.TryGetValue(file, out Object cached) && cached) return (T)cached;
                Object asset = Read(file, kind);
                if (!asset) continue;
                if (!(asset is Shader)) asset.name = Path.GetFileNameWithoutExtension(file);
                loaded[file] = asset;
                return (T)asset;
            }
            return null;
        }

        /// <summary>Maps each lower-case "folder/name" (no extension) to its files.</summary>
        static void BuildIndex()
        {
            index = new Dictionary<string, List<string>>();
            if (!Directory.Exists(Root)) return;
            var files = Directory.GetFiles(Root, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string relative = Path.GetRelativePath(Root, file).Replace('\\', '/');
                string key = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length).ToLowerInvariant();
                if (!index.TryGetValue(key, out List<string> list)) index[key] = list = new List<string>();
                list.Add(file);
            }
        }

        static Object Read(string file, Type kind)
        {
            byte[] data = File.ReadAllBytes(file);
            if (kind == typeof(TextAsset)) return new TextAsset { text = new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF') };
            if (kind == typeof(Texture2D))
            {
                var texture = new Texture2D(0, 0, TextureFormat.RGBA32, false);
                return texture.Decode(data) ? texture : null;
            }
            if (kind == typeof(AudioClip)) return AudioClip.Decode(data);
            if (kind == typeof(Shader))
            {
                // A shader file names itself on its first line: Shader "Group/Name".
                string text = Encoding.UTF8.GetString(data);
                int open = text.IndexOf('"'), close = open >= 0 ? text.IndexOf('"', open + 1) : -1;
                return Shader.Find(close > open ? text.Substring(open + 1, close - open - 1) : Path.GetFileNameWithoutExtension(file));
            }
            return new Material(Shader.Find("Standard"));
        }
    }
}
