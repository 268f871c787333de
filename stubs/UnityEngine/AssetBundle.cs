// Stand-in for Unity's engine (not Unity): AssetBundle. A bundle file here is a zip archive whose entries are named
// like the files under Resources ("sound/sdd.json") and read by the same rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object[]> loaded = new Dictionary<string, Object[]>(StringComparer.OrdinalIgnoreCase);

        // Null when the file is missing or not a zip archive.
        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                AssetBundle bundle = new AssetBundle();
                using (ZipArchive zip = ZipFile.OpenRead(path))
                {
                    foreach (ZipArchiveEntry e in zip.Entries.Where(e => e.Name != ""))
                    {
                        using (Stream s = e.Open())
                        using (MemoryStream m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            bundle.entries[e.FullName] = m.ToArray();
                        }
                    }
                }
                return bundle;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
        }

        // By the entry's name without its extension, as Resources paths go; loading twice gives the same object.
        public Object LoadAsset(string name, Type type)
        {
            string entry = entries.Keys.FirstOrDefault(k => string.Equals(Path.ChangeExtension(k, null), name, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                return null;
            }
            if (!loaded.TryGetValue(entry, out Object[] assets))
            {
                assets = loaded[entry] = Resources.Read(entry, entries[entry]);
            }
            return assets.FirstOrDefault(type.IsInstanceOfType);
        }

        // Done at once.
        public AssetBundleRequest LoadAssetAsync(string name) => new AssetBundleRequest { m_Asset = LoadAsset(name, typeof(Object)) };

        // Lets go of the bundle's data; objects loaded from it stay usable (DlcMgr unloads with false only).
        public void Unload(bool unloadAllLoadedObjects)
        {
            entries.Clear();
            loaded.Clear();
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset => m_Asset;
    }
}
