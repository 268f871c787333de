/*
 * Caches Unity assets in memory by lowercased path, loading misses from Resources first and then
 * from DlcMgr. The public Load methods lowercase the path and go through Cache or CacheAll, which
 * read and write the shared resObjs dictionary under a lock on it. Entries are evicted by name
 * when DLC files update, and all at once on low memory once Init has subscribed. Level lists from
 * the Preloader are stored by SetData and walked by CacheLevel or CacheLevelAsync, which fill the
 * cache and report progress through a GameAsyncOperation.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using common;

using UnityEngine;
using UnityEngine.UI.Ext;
using Object = UnityEngine.Object;

public class ResCacheMgr : InstanceTemplate<ResCacheMgr>
{
    /// <summary>
    /// One cache entry; a single asset is wrapped in a one-element array, so single and
    /// multi-object loads share the objs layout.
    /// </summary>
    public class ResObj
    {
        public string path;
        public object[] objs;
        public int loadCount;
        public long lastUse;

        public ResObj(string path, object obj)
        {
            this.path = path;
            this.objs = new object[] { obj };

            SetLastUse();
        }

        public ResObj(string path, object[] objs)
        {
            this.path = path;
            this.objs = objs;

            SetLastUse();
        }

        public void SetLastUse()
        {
        }
    }

    /// <summary>
    /// Puts one of three sources behind IAssetRequest; a direct asset takes precedence over the
    /// Resources request, which takes precedence over the DLC request.
    /// </summary>
    public class AssetRequest : IAssetRequest
    {
        ResourceRequest rr;
        DlcMgr.DlcAssetBundleRequest dabr;
        Object asset_;

        public AssetRequest(ResourceRequest inRr)
        {
            this.rr = inRr;
        }

        public AssetRequest(DlcMgr.DlcAssetBundleRequest inDabr)
        {
            this.dabr = inDabr;
        }

        public AssetRequest(Object asset)
        {
            this.asset_ = asset;
        }

        public UnityEngine.Object asset
        {
            get
            {
                if (asset_ != null)
                {
                    return asset_;
                }

                if (rr != null)
                {
                    return rr.asset;
                }

                if (dabr != null)
                {
                    return dabr.asset;
                }

                return null;
            }
        }

        public bool isDone
        {
            get
            {
                if (asset_ != null)
                {
                    return true;
                }

                if (rr != null)
                {
                    return rr.isDone;
                }

                if (dabr != null)
                {
                    return dabr.isDone;
                }

                // With no source set, the request counts as finished with a null asset.
                return true;
            }
        }
    }

    Dictionary<string, ResObj> resObjs = new Dictionary<string, ResObj>();

    Dictionary<string, Preloader.LevelRes> levelsRes = new Dictionary<string, Preloader.LevelRes>();

    bool inited;

    Regex dlcImagePathMatcher;

    public void SetData(List<Preloader.LevelRes> data)
    {
        foreach (var levelRes in data)
        {
            // A later entry with the same level name replaces an earlier one.
            levelsRes[levelRes.levelName] = levelRes;
        }
    }

    public Object LoadIfExists(string path)
    {
        // reportError is false here and true in Load; both store the result in the cache.
        return Load<Object>(path, false);
    }

    public Object Load(string path, bool doNotCache = false)
    {
        return Load<Object>(path, true, doNotCache);
    }

    public T Load<T>(string path, bool reportError = true, bool doNotCache = false) where T : Object
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        // Lowercasing makes keys case-insensitive: Load("UI/Panel") and Load("ui/panel") share one
        // entry.
        return Cache<T>(path.ToLower(), reportError, doNotCache);
    }

    public Object[] LoadAll(string path)
    {
        return LoadAll<Object>(path);
    }

    public T[] LoadAll<T>(string path, bool doNotCache = false) where T : Object
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        return CacheAll<T>(path.ToLower(), doNotCache);
    }

    public byte[] LoadEncAsBytes(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        return CacheEncAsBytes(path.ToLower());
    }

    public Object LoadFromDisk(string path, bool reportError = true)
    {
        return LoadFromDisk<Object>(path, reportError);
    }

    public IAssetRequest LoadFromDiskAsync(string path, bool reportError = true)
    {
        if (!string.IsNullOrEmpty(path))
        {
            path = path.ToLower();
        }

        ResourceRequest rr = Resources.LoadAsync(path);
        AssetRequest ar = new AssetRequest(rr);

        // The DLC fallback is taken only if the Resources request has already finished here with
        // no asset; a request still in progress is returned as is.
        if (ar.isDone && ar.asset == null)
        {
            ar = new AssetRequest(InstanceTemplate<DlcMgr>.instance.LoadAssetAsync(path));
        }

        return ar;
    }

    public T LoadFromDisk<T>(string path, bool reportError = true) where T : Object
    {
        // path must be non-null, since ToLower is called on it directly.
        path = path.ToLower();

        T asset = null;

        asset = Resources.Load<T>(path);

        if (asset == null)
        {
            // DLC is searched only after a Resources miss, so a Resources asset at the same path
            // shadows the DLC copy.
            asset = InstanceTemplate<DlcMgr>.instance.LoadAsset<T>(path);
        }

        return asset;

    }

    public Object[] LoadAllFromDisk(string path)
    {
        return LoadAllFromDisk<Object>(path);
    }

    public T[] LoadAllFromDisk<T>(string path) where T : Object
    {
        T[] assets = null;
        // Only Resources is searched and the path is used as given; CacheAll already passes it
        // lowercased.
        assets = Resources.LoadAll<T>(path);

        if (assets == null)
        {
        }

        return assets;
    }

    public void Init()
    {
        // The guard makes repeated Init calls harmless and subscribes the low-memory handler once.
        if (!inited)
        {
            MemoryMgr.instance.onLowMemory += OnLowMemory;

            // Group 2 captures the path between an optional leading assets/dlc prefix and the .png
            // extension.
            dlcImagePathMatcher = new Regex("^(assets/dlc/0.0.1/)?(.*)(\\.png)");

            DlcImage.loadAction = LoadDlcImage;

            inited = true;
        }
    }

    Sprite LoadDlcImage(string imagePath, string spriteName, Sprite placeholder)
    {
        var match = dlcImagePathMatcher.Match(imagePath);
        if (match != null && match.Success)
        {
            // For example, "Icons/Sword.png" gives "Icons/Sword", a Resources-style path without
            // an extension.
            var shortImagePath = match.Groups[2].ToString();

            // Locale Icon

            Sprite[] spArray = null;

            string language = string.Empty;

            // Any Chinese system language selects the ZHS variant; other languages leave language
            // empty and skip it.
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                    language = "ZHS";
                    break;
                default:
                    break;
            }

            if (language == "ZHS")
            {

                // For Icons/Sword this tries Icons/ZHS/Sword__ZHS; if that yields sprites, a
                // requested name such as icon becomes icon__ZHS so it matches the names in that
                // localized sheet.
                var localeImagePath = "Icons/ZHS/" + Path.GetFileNameWithoutExtension(shortImagePath) + "__ZHS";
                spArray = LoadAll<Sprite>(localeImagePath, false);
                if (spArray != null && spArray.Length > 0)
                {
                    spriteName += "__ZHS";
                }
            }
            if (spArray == null || spArray.Length == 0)
            {
                // Falls back to the base sheet when the language is not Chinese or the localized
                // sheet is missing or empty.
                spArray = LoadAll<Sprite>(shortImagePath, false);
            }

            // Names are compared case-insensitively; with no match, or with a path the regex
            // rejects, the placeholder is returned.
            spriteName = spriteName.ToLower();
            foreach (var sp in spArray)
            {
                if (sp.name.ToLower() == spriteName)
                {
                    return sp;
                }
            }
        }
        return placeholder;
    }

    public void DlcFileUpdated(string bundleName, string[] files)
    {
        // Only keys exactly equal to the given file names are removed, so the next load of those
        // paths reads from disk again.
        lock (resObjs)
        {
            foreach (var f in files)
            {
                ResObj obj;
                if (resObjs.TryGetValue(f, out obj))
                {
                    resObjs.Remove(f);
                }
            }
        }
    }
    void SetLastUse(ResObj obj)
    {
        obj.SetLastUse();
    }

    void OnLowMemory(MemoryMgr.LowLevel level, long totalSpace, long usedSpace, long leftSpace)
    {
        // DlcMgr.UnloadAssets runs at every level, with its flag set only for Critical.
        InstanceTemplate<DlcMgr>.instance.UnloadAssets(level == MemoryMgr.LowLevel.Critical);
        // Low, Middle and Critical also drop the whole cache and force a GC; only Low and Critical
        // then unload unused Resources assets.
        if (level == MemoryMgr.LowLevel.Low || level == MemoryMgr.LowLevel.Middle || level == MemoryMgr.LowLevel.Critical)
        {
            lock (resObjs)
            {
                resObjs.Clear();
            }
            System.GC.Collect();
            if (level != MemoryMgr.LowLevel.Middle)
            {
                UnityEngine.Resources.UnloadUnusedAssets();
            }
        }
    }

    public void CacheLevel(string level)
    {
        // Runs the same coroutine synchronously: every yield returns null, so draining MoveNext
        // preloads the whole list in one call and the progress object is discarded.
        var it = CacheLevelAsync_(level, new GameAsyncOperation());

        while (it.MoveNext()) ;
    }
    //更新场景用
    public GameAsyncOperation CacheLevelAsync(string level)
    {
        var loadingOp = new GameAsyncOperation();

        // Starts the coroutine on CommonApplication and returns at once; the caller polls progress
        // and isDone on the returned operation.
        CommonApplication.StartCoroutine(CacheLevelAsync_(level, loadingOp), null);

        return loadingOp;
    }

    IEnumerator CacheLevelAsync_(string level, GameAsyncOperation loadingOp)
    {
        // The first yield delays all work by one step, so even an unknown level completes only
        // after one frame when run as a coroutine.
        yield return null;

        if (levelsRes.ContainsKey(level))
        {
            var levelRes = levelsRes[level];

            float i = 0;
            // Progress is i / count after each path; four paths report 0.25, 0.5, 0.75 and then 1.
            var count = (float)levelRes.objPaths.Count;
            foreach (var path_ in levelRes.objPaths)
            {
                // Each path must contain a '.', or LastIndexOf returns -1 and Substring throws;
                // "Textures/Hero.PNG" splits into suffix ".png" and path "textures/hero".
                string suffix = path_.Substring(path_.LastIndexOf('.'));
                string path = path_.Substring(0, path_.LastIndexOf('.'));

                path = path.ToLower();
                suffix = suffix.ToLower();

                // Paths under bin/ go to the byte loader, suffixes listed in
                // Preloader._loadForAllSuffix load every sprite in the file, and anything else
                // loads one Object.
                if (path.StartsWith("bin/"))
                {
                    CacheEncAsBytes(path);
                }
                else if (System.Array.IndexOf(Preloader._loadForAllSuffix, suffix) != -1)
                {
                    CacheAll<Sprite>(path, false);
                }
                else
                {
                    Cache<Object>(path, true, false);
                }
                ++i;

                loadingOp.progress = i / count;

                yield return null;
            }
        }

        // Set even for a level with no entry, so anything polling the operation always sees
        // completion.
        loadingOp.progress = 1.0f;
        loadingOp.isDone = true;
    }

    T Cache<T>(string path, bool reportError = true, bool doNotCache = false) where T : Object
    {
        // 从缓存加载
        lock (resObjs)
        {
            // 直接读取缓存
            ResObj cachedObj;
            // An entry of another type is loaded again as T and replaced.
            if (resObjs.TryGetValue(path, out cachedObj) && cachedObj.objs[0] is T)
            {
                return (T)cachedObj.objs[0];
            }
        }

        // 从磁盘加载
        T asset = LoadFromDisk<T>(path, reportError);

        // 记入缓存
        if (!doNotCache && asset != null)
        {
            // Null results are never stored, so a missing path is looked up on disk on every call;
            // doNotCache loads without storing.
            ResObj a = new ResObj(path, asset);

            // The lock is not held while loading, so two concurrent misses can both load, and the
            // later write replaces the earlier entry.
            lock (resObjs)
            {
                resObjs[path] = a;
            }
        }

        return asset;
    }

    T[] CacheAll<T>(string path, bool doNotCache = false) where T : Object
    {
        lock (resObjs)
        {
            ResObj cachedObj;
            // A set holding other types is loaded again as T and replaced.
            if (resObjs.TryGetValue(path, out cachedObj) && Array.TrueForAll(cachedObj.objs, o => o is T))
            {
                // Each hit copies into a fresh T[], so callers cannot change the cached array.
                T[] objs = new T[cachedObj.objs.Length];
                for (int i = 0; i < cachedObj.objs.Length; ++i)
                {
                    objs[i] = cachedObj.objs[i] as T;
                }

                return objs;
            }
        }
        T[] objsFromDisk = LoadAllFromDisk<T>(path);

        // Empty results are not cached, so a path with no assets is searched again each time.
        if (!doNotCache && objsFromDisk != null && objsFromDisk.Length > 0)
        {
            ResObj a = new ResObj(path, objsFromDisk);
            lock (resObjs)
            {
                resObjs[path] = a;
            }
        }

        return objsFromDisk;
    }

    byte[] CacheEncAsBytes(string path)
    {
        lock (resObjs)
        {
            ResObj cachedObj;
            if (resObjs.TryGetValue(path, out cachedObj))
            {
                // Assumes the entry holds a byte array; an asset cached under the same key by
                // Cache or CacheAll makes this cast throw InvalidCastException.
                return (byte[])(cachedObj.objs[0]);
            }
        }
        byte[] encBytesArray = null;

        if (encBytesArray != null)
        {
            ResObj a = new ResObj(path, encBytesArray);
            lock (resObjs)
            {
                resObjs.Add(path, a);
            }
        }

        return encBytesArray;
    }

}
