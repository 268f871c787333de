/*
 * Tracks the on-demand download packs known to DlcMgr, keeps the player's download permission in
 * PlayerPrefs, and starts pack downloads either at once or through a permission callback supplied
 * by the caller. Byte totals are summed over the on-demand pack list, which is fetched once and
 * cached. The total size is cached on first read, while downloaded bytes are recomputed on every
 * read. A download that starts or is already running raises onNewDownloadArranged. Initialize
 * loads the saved permission, and until it runs allowDownload reads false.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using m;

/// <summary>
/// 下载内容管理系统
/// </summary>
public class Dlc : InstanceTemplate<Dlc>
{
	#region public
	
	public bool cellularPrompt = true;
	
	public Action onDownloading;
	public Action onNewDownloadArranged;
	
	public bool allowDownload
	{
		get { return allowDownload_; }
		set
		{
			allowDownload_ = value;
			// Every assignment is written through to PlayerPrefs, so Initialize can restore it on
			// a later launch, defaulting to 0 (not allowed).
			PlayerPrefs.SetInt(kAllowDownload, allowDownload_ ? 1 : 0);
		}
	}
	
	public float progress
	{
		// An empty pack set, or one whose sizes sum to 0, reports 1 so that it reads as complete.
		// For example, 30 of 120 bytes gives 0.25.
		get { return totalBytes > 0 ? (float)totalBytesDownloaded / totalBytes : 1f; }
	}
	
	private void Watch(DlcDownloader.AsyncOperation op)
	{
		if (onNewDownloadArranged != null)
			onNewDownloadArranged();
	}
	
	#endregion
	#region private
	private string[] allPacksOnDemand
	{
		get
		{
			if (allPacksOnDemand_ == null)
				allPacksOnDemand_ = InstanceTemplate<DlcMgr>.instance.GetAllPacks(DlcIndex.Demand.OnDemand);
			return allPacksOnDemand_;
		}
	}
	
	private long totalBytes_ = -1;
	public long totalBytes
	{
		get
		{ 
			// -1 marks "not yet computed". After the first sum the value is never refreshed, and
			// packs without bundle info add 0.
			if (totalBytes_ < 0)
			{
				long total = 0;

				var allPacks = allPacksOnDemand;
				foreach(string pack in allPacks)
				{
					var bundle = InstanceTemplate<DlcMgr>.instance.GetBundleInfo(pack);
					if (bundle != null)
						total += bundle.size;
				}

				totalBytes_ = total;
			}
			return totalBytes_;
		}
	}

	public long totalBytesDownloaded
	{
		get
		{
			long downloaded = 0;

			var allPacks = allPacksOnDemand;
			foreach(string pack in allPacks)
			{
				var bundle = InstanceTemplate<DlcMgr>.instance.GetBundleInfo(pack);
				if (bundle != null)
					downloaded += bundle.downloadedSize;
			}
			
			return downloaded;
		}
	}
	
	public long totalBytesRemaining
	{
		// Cached total minus the live downloaded sum.
		get { return totalBytes - totalBytesDownloaded; }
	}

	public void Initialize()
	{
		int iAllow = PlayerPrefs.GetInt(kAllowDownload, 0);
		allowDownload_ = iAllow != 0;
	}
	
	// 资源管理系统
	public bool CheckBundleUpdate(string bundleName, Action<Action> onDlcUpdateWithoutPermission = null)
	{
		var bundle = InstanceTemplate<DlcMgr>.instance.GetBundleInfo(bundleName);
		// Returns true for a known bundle that is not yet downloaded, whether or not a download
		// actually started. Returns false for unknown or finished bundles.
		if (bundle != null && !bundle.downloaded)
		{
			if (allowDownload)
			{
				DownloadPack(bundleName);
			}
			else
			{
				if (onDlcUpdateWithoutPermission != null)
					onDlcUpdateWithoutPermission(() => DownloadPack(bundleName));
			}
			return true;
		}
		return false;
	}
	
	// 资源管理系统——兼容版
	public bool CheckUpdate(string fname, out string bundleName, Action<Action> onDlcUpdateWithoutPermission = null)
	{
        // Always outputs an empty bundle name and reports no update.
        bundleName = string.Empty;
		return false;
	}
	
	private void DownloadPack(string packName)
	{
		DlcDownloader.AsyncOperation op; 
		DlcDownloader.Error err = InstanceTemplate<DlcMgr>.instance.StartDownload(packName, out op);
		// InProcess counts as success here, so asking again for a running pack still notifies
		// listeners. Any other error is dropped without notice.
		if (err == DlcDownloader.Error.InProcess || err == DlcDownloader.Error.Succeeded)
		{
			if (op != null)
				Watch(op);
		}
	}
	
	public bool hasAnyDownloadings
	{
		get { return totalBytesRemaining > 0;  }
	}
	
	static int GetPackPrio(string packName)
	{
		// A lower value downloads earlier. The icon pack comes first (10), then Pawns_ (20),
		// Skills_ (40), Event_ (50) and everything else (1000).
		return
			packName == "Icons_OnDemand.pack" ? 10
			: packName.StartsWith("Pawns_") ? 20
			: packName.StartsWith("Skills_") ? 40
			: packName.StartsWith("Event_") ? 50
			: 1000;
	}
	
	public void ArrangeAllOnDemandPacks()
	{
		// Setting this property also saves the permission, so later CheckBundleUpdate calls
		// download without asking.
		allowDownload = true;
		
		var packs = InstanceTemplate<DlcMgr>.instance.GetAllPacks(DlcIndex.Demand.OnDemand);
		
		// Sorts ascending by priority, so "Pawns_A" (20) comes before "Event_B" (50). Array.Sort
		// is not stable, so packs of equal priority have no fixed order.
		Array.Sort(packs, (string a, string b) => GetPackPrio(a) - GetPackPrio(b));
		
		foreach (var pack in packs)
		{
			DownloadPack(pack);
		}
	}
	
	public bool hasAnyUpdate
	{
		get
		{
			var allPacks = allPacksOnDemand;
			foreach(string pack in allPacks)
			{
				var bundle = InstanceTemplate<DlcMgr>.instance.GetBundleInfo(pack);
				if (bundle != null && !bundle.downloaded)
					return true;
			}
			
			return false;
		}
	}
	
	public static int maxDownloadThread = 2;
	
	#endregion
	#region data
	
	const string kAllowDownload = "AllowDownload"; // PlayerPrefs key
	bool allowDownload_;
	float progress_;
	string[] allPacksOnDemand_;
	#endregion
}
