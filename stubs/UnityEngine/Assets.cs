// Stand-in for Unity's TextAsset, AssetBundle (a plain zip whose entries are assets named by their
// file names) and Resources (text files under dataPath/Resources and objects the host registers).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_bytes = bytes;
        }

        public byte[] bytes { get { return m_bytes; } }

    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, TextAsset> m_assets = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);
        bool m_scenes = true;

        public bool isStreamedSceneAssetBundle { get { return m_scenes; } }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            AssetBundle bundle = null;
            try
            {
                // The zip is read at once, on the caller's thread, not in the background as in
                // Unity; only assetBundle waits for isDone.
                bundle = Read(binary);
            }
            catch (InvalidDataException)
            {
            }
            if (bundle == null)
                Debug.LogError("Failed to read data for the AssetBundle.");
            return new AssetBundleCreateRequest(bundle);
        }

        static AssetBundle Read(byte[] binary)
        {
            if (binary == null || binary.Length == 0)
                return null;
            var bundle = new AssetBundle();
            using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.Name.Length == 0)
                        continue;
                    var data = new MemoryStream();
                    using (Stream s = entry.Open())
                        s.CopyTo(data);
                    bundle.m_assets[entry.Name] = new TextAsset(Path.GetFileNameWithoutExtension(entry.Name), data.ToArray());
                    bundle.m_scenes &= entry.Name.EndsWith(".unity", StringComparison.OrdinalIgnoreCase);
                }
            }
            bundle.m_scenes &= bundle.m_assets.Count > 0;
            return bundle;
        }

        /// <summary>The asset whose file name is name (case ignored), or null.</summary>
        public Object LoadAsset(string name)
        {
            TextAsset asset;
            if (m_scenes || !m_assets.TryGetValue(name ?? string.Empty, out asset) || !asset)
                return null;
            return asset;
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            // The asset is looked up at the call; the request only hides it until isDone.
            return new AssetBundleRequest(LoadAsset(name));
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (TextAsset asset in m_assets.Values)
                    asset.m_destroyed = true;
            m_assets.Clear();
            m_destroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly AssetBundle m_bundle;

        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            m_bundle = bundle;
        }

        public AssetBundle assetBundle { get { return isDone ? m_bundle : null; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object m_asset;

        internal AssetBundleRequest(Object asset)
        {
            m_asset = asset;
        }

        public Object asset { get { return isDone ? m_asset : null; } }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Func<Object>> s_registered = new Dictionary<string, Func<Object>>();

        /// <summary>Host hook: make answers the asset at path on its first Load, as a prefab or other
        /// asset would be read. A GameObject it makes is an asset, not a scene object: it leaves the
        /// world without being awoken.</summary>
        public static void Register(string path, Func<Object> make)
        {
            Object made = null;
            s_registered[path] = () =>
            {
                if (ReferenceEquals(made, null))
                    made = Make(make);
                return made;
            };
        }

        static Object Make(Func<Object> make)
        {
            Object made;
            int deferred = Engine.s_deferred.Count;
            Engine.s_deferAwake++;
            try
            {
                made = make();
            }
            finally
            {
                Engine.s_deferAwake--;
            }
            GameObject go = made as GameObject;
            if (go != null)
            {
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                {
                    Engine.s_objects.Remove(t.gameObject);
                    Engine.s_deferred.Remove(t.gameObject);
                }
            }
            if (Engine.s_deferAwake == 0 && Engine.s_deferred.Count > deferred)
                Engine.AwakeDeferred();
            return made;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object found = null;
            Func<Object> make;
            if (s_registered.TryGetValue(path, out make))
            {
                found = make();
            }
            else
            {
                string file = Path.Combine(Application.dataPath, "Resources", path);
                string dir = Path.GetDirectoryName(file);
                if (Directory.Exists(dir))
                {
                    foreach (string f in Directory.GetFiles(dir, Path.GetFileName(file) + ".*"))
                    {
                        if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(file) && !f.EndsWith(".meta"))
                        {
                            // Any file with that name, except a .meta file, becomes a TextAsset of
                            // its raw bytes whatever its extension, where Unity imports images,
                            // audio and the like as their own types. Asking for a type that a
                            // TextAsset is not then gives null.
                            found = new TextAsset(Path.GetFileName(file), File.ReadAllBytes(f));
                            break;
                        }
                    }
                }
            }
            return found && systemTypeInstance.IsInstanceOfType(found) ? found : null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unloads nothing, unlike Unity, which frees assets that are no longer referenced.
            return new FrameOperation();
        }
    }
}
