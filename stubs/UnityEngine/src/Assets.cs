// Stand-in for the Unity engine (UnityEngine.CoreModule), not the engine: assets read from plain files.
// Resources.Load("Image/x") reads <Player.ResourcesFolder>/Image/x.<any extension>; prefabs come from
// Player.AddPrefab. An asset bundle here is a zip archive whose entries are the assets, named by their
// paths (e.g. assets/resources/image/x.png). Images load as a Sprite unless a texture is asked for;
// .wav/.mp3/.ogg as AudioClip, .mp4/.webm/.mov as VideoClip, .ttf/.otf as Font, anything else as TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine.StandIn;
using UnityEngine.Video;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        private static string Folder => Player.ResourcesFolder ?? Path.Combine(Application.dataPath, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (Player.prefabs.TryGetValue(path, out var prefab))
                return systemTypeInstance.IsInstanceOfType(prefab) ? prefab : typeof(Component).IsAssignableFrom(systemTypeInstance) ? prefab.GetComponent(systemTypeInstance) : null;
            var dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, Path.GetFileName(path) + ".*")
                .Select(file => LoadFile(file, systemTypeInstance))
                .FirstOrDefault(asset => asset != null);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Folder, path);
            var files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories) : new string[0];
            var prefix = path.TrimEnd('/') + "/";
            return files.Select(file => LoadFile(file, typeof(T)) as T)
                .Concat(Player.prefabs.Where(p => p.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value as T))
                .Where(asset => asset != null).ToArray();
        }

        /// <summary>Every loaded asset, prefab and scene object of that type, inactive ones too.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Player.loadedAssets.OfType<T>()
                .Concat(Player.prefabs.Values.SelectMany(p => p.GetComponentsInChildren<T>(true)))
                .Concat(Player.Find<T>(true)).ToArray();

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var asset = AssetFiles.Create(Path.GetFileNameWithoutExtension(path), Path.GetExtension(path), new byte[0], typeof(T));
            return asset as T;
        }

        private static Object LoadFile(string file, Type type)
        {
            var key = file + "|" + type.FullName;
            if (cache.TryGetValue(key, out var asset) && asset) return asset;
            asset = AssetFiles.Create(Path.GetFileNameWithoutExtension(file), Path.GetExtension(file), File.ReadAllBytes(file), type);
            if (asset != null) cache[key] = asset;
            return asset;
        }
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Null when the file is not a bundle.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                var bundle = new AssetBundle { name = Path.GetFileNameWithoutExtension(path) };
                using (var zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
                {
                    foreach (var entry in zip.Entries.Where(e => e.Name.Length > 0))
                        using (var stream = entry.Open())
                        using (var memory = new MemoryStream())
                        {
                            stream.CopyTo(memory);
                            bundle.entries[entry.FullName] = memory.ToArray();
                        }
                }
                return bundle;
            }
            catch (Exception e) when (e is InvalidDataException || e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogError($"Unable to read header from archive file: {path}");
                return null;
            }
        }

        /// <summary>An asset is named by its path, with or without its extension, in any case.</summary>
        private string Find(string name) =>
            entries.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.ChangeExtension(k, null), name, StringComparison.OrdinalIgnoreCase));

        public bool Contains(string name) => Find(name) != null;

        public string[] GetAllAssetNames() => entries.Keys.Select(k => k.ToLowerInvariant()).ToArray();

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            var key = Find(name);
            if (key == null) return null;
            if (!loaded.TryGetValue(key + "|" + type.FullName, out var asset) || !asset)
                loaded[key + "|" + type.FullName] = asset = AssetFiles.Create(Path.GetFileNameWithoutExtension(key), Path.GetExtension(key), entries[key], type);
            return asset;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var asset in loaded.Values) Player.DestroyNow(asset);
            loaded.Clear();
            entries.Clear();
            destroyed = true;
        }
    }

    /// <summary>Turns a file's bytes into the asset its extension names, if that is of the wanted type.</summary>
    internal static class AssetFiles
    {
        internal static Object Create(string name, string extension, byte[] data, Type wanted)
        {
            Object asset;
            switch ((extension ?? "").ToLowerInvariant())
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                    var texture = new Texture2D(2, 2);
                    texture.LoadImage(data);
                    texture.name = name;
                    asset = typeof(Texture).IsAssignableFrom(wanted) ? (Object)texture : Sprite.Create(texture);
                    break;
                case ".wav":
                case ".mp3":
                case ".ogg":
                    asset = AudioClip.FromFile(data);
                    break;
                case ".mp4":
                case ".webm":
                case ".mov":
                    asset = new VideoClip();
                    break;
                case ".ttf":
                case ".otf":
                    asset = new Font(name);
                    break;
                default:
                    asset = new TextAsset(data);
                    break;
            }
            asset.name = name;
            if (!wanted.IsInstanceOfType(asset)) return null;
            Player.loadedAssets.Add(asset);
            return asset;
        }
    }
}
