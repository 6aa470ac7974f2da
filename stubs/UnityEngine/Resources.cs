// Stand-in for the Unity engine (UnityEngine.Resources, ResourceRequest and TextAsset): assets
// are files under EngineHost.ResourcesFolder, named without their extension. Text and binary
// files load as TextAsset, images as Sprite, sound files as AudioClip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Resolves a resource path under EngineHost.ResourcesFolder folder by folder, taking an
    /// exact-case folder or file name first and a case-insensitive match only when none exists.
    /// Candidate files are sorted ordinally, filtered by the extension groups that suit the
    /// requested type, and loaded by LoadFile. LoadFile caches assets by full path, so repeated
    /// loads return the same object until UnloadAsset removes it. Unlike Unity, where LoadAsync
    /// finishes over later frames, here it finishes before it returns.
    /// </summary>
    public class TextAsset : Object
    {
        readonly byte[] content;

        internal TextAsset(string name, byte[] content)
        {
            this.name = name;
            this.content = content;
        }

        public byte[] bytes => content;

        public string text => Encoding.UTF8.GetString(content).TrimStart('\uFEFF');

        public override string ToString() => text;
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset)
        {
            this.asset = asset;
            Complete();
        }

        public Object asset { get; }
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly string[] audioExtensions = { ".wav", ".mp3", ".ogg" };

        /// <summary>Loaded assets by file path: the same path gives the same object until unloaded.</summary>
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            string folder = string.IsNullOrEmpty(path) ? null : FindFolder(Path.GetDirectoryName(path));
            if (folder == null)
            {
                return null;
            }
            string name = Path.GetFileName(path);
            var files = Directory.GetFiles(folder).Where(f => Path.GetFileNameWithoutExtension(f) == name).ToList();
            if (files.Count == 0)
            {
                files = Directory.GetFiles(folder).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            files.Sort(StringComparer.Ordinal);
            return files.Where(f => Accepts(typeof(T), f)).Select(LoadFile).OfType<T>().FirstOrDefault();
        }

        /// <summary>Every asset of the kind in the folder and its subfolders, in path order.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = FindFolder(path);
            if (folder == null)
            {
                T single = Load<T>(path);
                return single != null ? new[] { single } : new T[0];
            }
            var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToList();
            files.Sort(StringComparer.Ordinal);
            return files.Where(f => Accepts(typeof(T), f)).Select(LoadFile).OfType<T>().ToArray();
        }

        /// <summary>Loads at once; the request is already done when it is returned.</summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest(Load<T>(path));
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // This only drops the asset from the cache, so the next Load of that path builds a new
            // object.
            foreach (var key in cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
            {
                cache.Remove(key);
            }
        }

        /// <summary>Nothing unused can be told apart from unloaded here, so this only completes.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        /// <summary>The folder under ResourcesFolder for a relative path, matching case only if it must.</summary>
        static string FindFolder(string path)
        {
            string folder = EngineHost.ResourcesFolder;
            if (!Directory.Exists(folder))
            {
                return null;
            }
            foreach (string part in (path ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(folder, part);
                if (!Directory.Exists(next))
                {
                    next = Directory.GetDirectories(folder).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                    if (next == null)
                    {
                        return null;
                    }
                }
                folder = next;
            }
            return folder;
        }

        static bool Accepts(Type type, string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            return textExtensions.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset))
                || imageExtensions.Contains(ext) && type.IsAssignableFrom(typeof(Sprite))
                || audioExtensions.Contains(ext) && type.IsAssignableFrom(typeof(AudioClip));
        }

        static Object LoadFile(string file)
        {
            string key = Path.GetFullPath(file);
            if (cache.TryGetValue(key, out var cached) && cached)
            {
                return cached;
            }
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object asset;
            if (textExtensions.Contains(ext))
            {
                asset = new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            }
            else if (imageExtensions.Contains(ext))
            {
                asset = Sprite.FromFile(file);
            }
            else
            {
                asset = AudioClip.FromFile(file);
            }
            if (asset != null)
            {
                cache[key] = asset;
            }
            return asset;
        }
    }
}
