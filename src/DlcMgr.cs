using System.Collections.Generic;
using System.IO;
using common;
using UnityEngine;

/// <summary>
/// Downloadable packs: reads the server's index, keeps the pack files under
/// persistentDataPath/Dlc and downloads them, at most Dlc.maxDownloadThread at once. A pack is
/// downloaded when its file is stored with the index's size. A stored pack is an asset bundle:
/// ResCacheMgr loads the files that its index entry lists through LoadAsset / LoadAssetAsync.
/// </summary>
public class DlcMgr
{
    public class BundleInfo
    {
        internal DlcIndex.Pack pack;
        public bool downloaded;
        internal bool broken;  // a stored file of another size was found and removed

        public long size
        {
            get { return pack.size; }
        }

        public long downloadedSize
        {
            get { return downloaded ? pack.size : 0; }
        }
    }

    /// <summary>
    /// What ResCacheMgr.AssetRequest reads of an asset load from a pack; done with no asset when
    /// no stored pack lists the path.
    /// </summary>
    public class DlcAssetBundleRequest
    {
        internal AssetBundleRequest request;

        public UnityEngine.Object asset
        {
            get { return request == null ? null : request.asset; }
        }

        public bool isDone
        {
            get { return request == null || request.isDone; }
        }
    }

    public bool isReadyForDownloading { get; private set; }

    public bool hasRequiredBundles
    {
        get { return bundles.Exists(b => b.pack.demand == DlcIndex.Demand.Mandatory && !b.downloaded); }
    }

    string folder;
    string rootUrl;
    List<BundleInfo> bundles = new List<BundleInfo>();
    List<DlcDownloader> queued = new List<DlcDownloader>();
    List<DlcDownloader> running = new List<DlcDownloader>();
    Dictionary<string, AssetBundle> opened = new Dictionary<string, AssetBundle>();

    public void Initialize()
    {
        folder = Path.Combine(Application.persistentDataPath, "Dlc");
        Directory.CreateDirectory(folder);
    }

    /// <summary>
    /// Delivers finished downloads (a failed one is queued again), then starts queued ones.
    /// </summary>
    public void Update()
    {
        foreach (var d in running.FindAll(d => d.isFinished))
        {
            running.Remove(d);
            Deliver(d);
        }

        while (queued.Count > 0 && running.Count < Dlc.maxDownloadThread)
        {
            var d = queued[0];
            queued.RemoveAt(0);
            running.Add(d);
            d.Start(rootUrl);
        }
    }

    /// <summary>
    /// Fetches url + version + "/index.json". A failed index leaves no packs.
    /// </summary>
    public void UpdateRootUrlAndServerVer(string url, string version)
    {
        rootUrl = url + version + "/";
        isReadyForDownloading = false;
        WebRequest2.Download(rootUrl + "index.json", bytes =>
        {
            bundles.Clear();
            if (bytes != null)
            {
                foreach (var pack in DlcIndex.Parse(bytes).packs)
                {
                    var b = new BundleInfo { pack = pack };
                    CheckStored(b);
                    bundles.Add(b);
                }
            }
            isReadyForDownloading = true;
        });
    }

    public string[] GetAllPacks(DlcIndex.Demand demand)
    {
        return bundles.FindAll(b => b.pack.demand == demand).ConvertAll(b => b.pack.name).ToArray();
    }

    /// <summary>
    /// Null for a pack the index does not list.
    /// </summary>
    public BundleInfo GetBundleInfo(string name)
    {
        return bundles.Find(b => b.pack.name == name);
    }

    public DlcDownloader.Error StartDownload(string name, out DlcDownloader.AsyncOperation op)
    {
        op = null;
        var bundle = GetBundleInfo(name);
        // An unknown or already downloaded pack has nothing to download: Succeeded with no
        // operation, so Dlc tells no listener.
        if (bundle == null || bundle.downloaded)
        {
            return DlcDownloader.Error.Succeeded;
        }

        var d = FindDownloader(name);
        if (d != null)
        {
            op = d.op;
            return DlcDownloader.Error.InProcess;
        }

        op = Enqueue(bundle).op;
        return DlcDownloader.Error.Succeeded;
    }

    /// <summary>
    /// One operation over every mandatory pack not yet downloaded (done at once when there is none).
    /// </summary>
    public void StartDownloadMandatory(out DlcDownloader.AsyncOperation op)
    {
        var missing = bundles.FindAll(b => b.pack.demand == DlcIndex.Demand.Mandatory && !b.downloaded);
        op = new DlcDownloader.AsyncOperation(missing.Count,
            missing.Exists(b => b.broken) ? DlcDownloader.Error.BrokenLocalFiles : DlcDownloader.Error.InProcess);
        foreach (var b in missing)
        {
            (FindDownloader(b.pack.name) ?? Enqueue(b)).ops.Add(op);
        }
    }

    /// <summary>
    /// The asset at a resource path ("sound/sdd") from the stored pack that lists it, else null.
    /// </summary>
    public T LoadAsset<T>(string path) where T : UnityEngine.Object
    {
        var bundle = Open(path);
        return bundle == null ? null : bundle.LoadAsset(path, typeof(T)) as T;
    }

    public DlcAssetBundleRequest LoadAssetAsync(string path)
    {
        var bundle = Open(path);
        return new DlcAssetBundleRequest { request = bundle == null ? null : bundle.LoadAssetAsync(path) };
    }

    /// <summary>
    /// Only the opened packs are held: a critical level lets go of them and a later load opens
    /// them again; objects already loaded from them stay usable.
    /// </summary>
    public void UnloadAssets(bool critical)
    {
        if (critical)
        {
            foreach (var bundle in opened.Values)
            {
                bundle.Unload(false);
            }
            opened.Clear();
        }
    }

    AssetBundle Open(string path)
    {
        var info = bundles.Find(b => b.downloaded && System.Array.IndexOf(b.pack.files, path) >= 0);
        if (info == null)
        {
            return null;
        }

        AssetBundle bundle;
        if (!opened.TryGetValue(info.pack.name, out bundle))
        {
            // A file that does not open is tried again on the next load.
            bundle = AssetBundle.LoadFromFile(Path.Combine(folder, info.pack.name));
            if (bundle != null)
            {
                opened[info.pack.name] = bundle;
            }
        }
        return bundle;
    }

    DlcDownloader FindDownloader(string name)
    {
        return queued.Find(d => d.pack.name == name) ?? running.Find(d => d.pack.name == name);
    }

    DlcDownloader Enqueue(BundleInfo bundle)
    {
        var d = new DlcDownloader(bundle.pack,
            bundle.broken ? DlcDownloader.Error.BrokenLocalFiles : DlcDownloader.Error.InProcess);
        queued.Add(d);
        return d;
    }

    void Deliver(DlcDownloader d)
    {
        var bundle = GetBundleInfo(d.pack.name);
        var result = DlcDownloader.Error.Timeout;
        if (d.body != null)
        {
            File.WriteAllBytes(Path.Combine(folder, d.pack.name), d.body);
            result = CheckStored(bundle) ? DlcDownloader.Error.Succeeded : DlcDownloader.Error.BrokenLocalFiles;
        }

        if (result != DlcDownloader.Error.Succeeded)
        {
            d.ops.ForEach(op => op.Failed(result));
            queued.Add(d);
            return;
        }

        ResCacheMgr.instance.DlcFileUpdated(d.pack.name, d.pack.files);
        SoundMgr.instance.DlcFileUpdated(d.pack.name, d.pack.files);
        d.ops.ForEach(op => op.PackLanded());
    }

    /// <summary>
    /// Downloaded when the stored file has the index's size; a file of another size is removed.
    /// </summary>
    bool CheckStored(BundleInfo bundle)
    {
        var file = new FileInfo(Path.Combine(folder, bundle.pack.name));
        bundle.downloaded = file.Exists && file.Length == bundle.pack.size;
        bundle.broken = file.Exists && !bundle.downloaded;
        if (bundle.broken)
        {
            file.Delete();
        }
        return bundle.downloaded;
    }
}
