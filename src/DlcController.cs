/*
 * Publishes the live instance through the static current property and stays subscribed to Dlc's
 * onNewDownloadArranged from Awake to OnDestroy, then detaches the handler when the object is
 * destroyed.
 */
using UnityEngine;
using m;
using UnityEngine.UI;

/// <summary>
/// 下载管理界面的基础控制
/// </summary>
public class DlcController : MonoBehaviour
{
	#region MonoBehaviours

	void Awake()
	{
		current = this;
		
		Dlc.instance.onNewDownloadArranged += HandleNewDownloadArranged;
	}
	
	void OnDestroy()
	{
		current = null;
		
		Dlc.instance.onNewDownloadArranged -= HandleNewDownloadArranged;
	}

	#endregion
	#region public:properties

	public static DlcController current
	{
		get;
		private set;
	}

	#endregion
	#region public:methods
	
	void HandleNewDownloadArranged()
	{
	}
	
	#endregion
}
