// Stand-in for Unity's engine (not Unity): Resources, reading the files under Application.dataPath/Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Audio;

namespace UnityEngine
{
    // Paths are case-insensitive, without extension. .txt .json .bytes .xml .csv: TextAsset; .png: Texture2D and
    // Sprite; .wav: AudioClip; .mixer: AudioMixer; .prefab: GameObject template. Loaded assets are kept per file,
    // so loading twice gives the same object.
    public sealed class Resources
    {
        static readonly Dictionary<string, Object[]> cache = new Dictionary<string, Object[]>();
        static readonly JsonSerializerOptions fieldOptions = new JsonSerializerOptions { IncludeFields = true };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (string file in Find(path, false))
            {
                Object[] assets = Assets(file);
                Object o = assets.FirstOrDefault(systemTypeInstance.IsInstanceOfType);
                if (o == null && typeof(Component).IsAssignableFrom(systemTypeInstance) && assets.FirstOrDefault() is GameObject go)
                {
                    o = go.GetComponent(systemTypeInstance);
                }
                if (o != null)
                {
                    return o;
                }
            }
            return null;
        }

        /// <summary>
        /// The asset is loaded before LoadAsync returns, unlike Unity, where the request finishes
        /// over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path) => new ResourceRequest { m_Asset = Load(path) };

        // The T assets of the file at path, or of every file directly in the folder at path.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<string> files = Find(path, false);
            if (files.Count == 0)
            {
                files = Find(path, true).SelectMany(d => Directory.GetFiles(d).OrderBy(f => f, StringComparer.Ordinal)).ToList();
            }
            return files.SelectMany(Assets).OfType<T>().ToArray();
        }

        /// <summary>
        /// Nothing is unloaded, unlike Unity, which frees assets that are no longer referenced;
        /// assets already cached stay cached.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        static List<string> Find(string path, bool directories)
        {
            string root = Path.Combine(Application.dataPath, "Resources");
            List<string> dirs = new List<string>();
            if (path == null || !Directory.Exists(root))
            {
                return dirs;
            }
            dirs.Add(root);
            string[] parts = path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                bool last = i == parts.Length - 1;
                dirs = dirs.SelectMany(d => last && !directories ? Directory.GetFiles(d) : Directory.GetDirectories(d))
                    .Where(e => string.Equals(last && !directories ? Path.GetFileNameWithoutExtension(e) : Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase))
                    .OrderBy(e => e, StringComparer.Ordinal).ToList();
            }
            return parts.Length == 0 && !directories ? new List<string>() : dirs;
        }

        static Object[] Assets(string file)
        {
            lock (cache)
            {
                return cache.TryGetValue(file, out Object[] assets) ? assets : cache[file] = Read(file, File.ReadAllBytes(file));
            }
        }

        // The assets of one file by its extension; AssetBundle reads its entries the same way.
        internal static Object[] Read(string file, byte[] b)
        {
            Object[] assets;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".txt": case ".json": case ".bytes": case ".xml": case ".csv":
                    assets = new Object[] { new TextAsset(b) };
                    break;
                case ".png":
                    // Only the width and height are read, as big-endian ints at offsets 16 and 20
                    // of the PNG header. The file's pixels are not passed to the texture, unlike
                    // Unity, which imports the image. A file shorter than 24 bytes gives a 0 by 0
                    // texture.
                    Texture2D tex = b.Length < 24 ? new Texture2D(0, 0) : new Texture2D((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
                    assets = new Object[] { tex, Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) };
                    break;
                case ".wav":
                    assets = new Object[] { LoadWav(b) };
                    break;
                case ".mixer":
                    assets = new Object[] { LoadMixer(Encoding.UTF8.GetString(b)) };
                    break;
                case ".prefab":
                    assets = new Object[] { LoadPrefab(Encoding.UTF8.GetString(b), Path.GetFileNameWithoutExtension(file)) };
                    break;
                default:
                    assets = new Object[0];
                    break;
            }
            foreach (Object o in assets)
            {
                o.name = o.name == "" ? Path.GetFileNameWithoutExtension(file) : o.name;
            }
            return assets;
        }

        // The length comes from the header: the data chunk's size over channels * bytes per sample.
        static AudioClip LoadWav(byte[] b)
        {
            int channels = 1, rate = 44100, bits = 16, data = 0;
            for (int p = 12; p + 8 <= b.Length && data == 0; p += 8 + BitConverter.ToInt32(b, p + 4) + (BitConverter.ToInt32(b, p + 4) & 1))
            {
                string id = Encoding.ASCII.GetString(b, p, 4);
                if (id == "fmt " && p + 24 <= b.Length)
                {
                    channels = BitConverter.ToInt16(b, p + 10);
                    rate = BitConverter.ToInt32(b, p + 12);
                    bits = BitConverter.ToInt16(b, p + 22);
                }
                data = id == "data" ? BitConverter.ToInt32(b, p + 4) : 0;
            }
            // Only the sample count, channels and rate reach the clip, and no sample data is
            // passed, unlike Unity, which imports the audio. For example, a 176400-byte data chunk
            // of 16-bit stereo gives 176400 / (2 * 16 / 8) = 44100 samples.
            return AudioClip.Create("", data / Math.Max(1, channels * bits / 8), channels, rate, false);
        }

        // One group path a line ("Master/Music"); a group is named by the path's last part.
        static AudioMixer LoadMixer(string text)
        {
            AudioMixer mixer = new AudioMixer();
            foreach (string path in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                mixer.groups.Add(new AudioMixerGroup { path = path, name = path.Substring(path.LastIndexOf('/') + 1) });
            }
            return mixer;
        }

        // ---- .prefab: JSON {name, tag, layer (a layer name), components: [{type, fields}], children: [...]} ----

        static JsonElement ReadJson(string text)
        {
            JsonDocumentOptions o = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (JsonDocument doc = JsonDocument.Parse(text, o))
            {
                return doc.RootElement.Clone();
            }
        }

        static void SetFields(object target, JsonElement e, GameObject root)
        {
            if (e.TryGetProperty("fields", out JsonElement fields))
            {
                foreach (JsonProperty p in fields.EnumerateObject())
                {
                    SetMember(target, p.Name, p.Value, root);
                }
            }
        }

        // Fields are set once the whole tree exists, so references can point anywhere in it.
        static GameObject LoadPrefab(string text, string name)
        {
            List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
            GameObject root = Build(ReadJson(text), null, name, fields);
            fields.ForEach(kv => SetFields(kv.Key, kv.Value, root));
            return root;
        }

        static GameObject Build(JsonElement e, Transform parent, string defaultName, List<KeyValuePair<Component, JsonElement>> fields)
        {
            GameObject go = new GameObject(e.TryGetProperty("name", out JsonElement v) ? v.GetString() : defaultName, false);
            go.tag = e.TryGetProperty("tag", out v) ? v.GetString() : go.tag;
            go.layer = e.TryGetProperty("layer", out v) ? LayerMask.NameToLayer(v.GetString()) : 0;
            go.transform.SetParentRaw(parent);
            foreach (JsonElement c in e.TryGetProperty("components", out v) ? v.EnumerateArray() : default)
            {
                Type type = FindType(c.GetProperty("type").GetString());
                if (type == null)
                {
                    Debug.LogError("The referenced script (" + c.GetProperty("type").GetString() + ") on " + go.name + " is missing!");
                    continue;
                }
                fields.Add(new KeyValuePair<Component, JsonElement>(go.AddComponent(type), c));
            }
            foreach (JsonElement c in e.TryGetProperty("children", out v) ? v.EnumerateArray() : default)
            {
                Build(c, go.transform, "GameObject", fields);
            }
            return go;
        }

        // By full or short name: UnityEngine first, then Assembly-CSharp, then the other loaded assemblies.
        static Type FindType(string name)
        {
            List<Assembly> asms = new List<Assembly> { typeof(Object).Assembly };
            try
            {
                asms.Add(Assembly.Load("Assembly-CSharp"));
            }
            catch (Exception)
            {
            }
            asms.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            return asms.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                ?? asms.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types; } })
                    .FirstOrDefault(t => t != null && t.Name == name && typeof(Object).IsAssignableFrom(t));
        }

        static void SetMember(object target, string name, JsonElement value, GameObject root)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags);
                if (f != null)
                {
                    f.SetValue(target, FromJson(value, f.FieldType, root));
                    return;
                }
            }
            Debug.LogWarning("No field " + name + " on " + target.GetType().FullName);
        }

        // An engine object is the path of an object in the same prefab ("" = the root); else a plain value, a list or an array.
        static object FromJson(JsonElement v, Type t, GameObject root)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                Transform tr = v.GetString() == "" ? root.transform : root.transform.Find(v.GetString());
                return tr == null ? null : t == typeof(GameObject) ? tr.gameObject : t.IsInstanceOfType(tr) ? tr : (object)tr.GetComponent(t);
            }
            if (v.ValueKind != JsonValueKind.Array)
            {
                // A plain value: string, bool, number, enum (by name) or an object of the type's public fields.
                return t == typeof(string) ? v.GetString() : t.IsEnum ? Enum.Parse(t, v.GetString()) : JsonSerializer.Deserialize(v.GetRawText(), t, fieldOptions);
            }
            Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
            foreach (JsonElement x in v.EnumerateArray())
            {
                list.Add(FromJson(x, et, root));
            }
            if (!t.IsArray)
            {
                return list;
            }
            Array a = Array.CreateInstance(et, list.Count);
            list.CopyTo(a, 0);
            return a;
        }
    }
}
