/*
 * Holds colour tables and track and obstacle prefabs assigned in the inspector, reachable through
 * a static instance that is set in Awake and cleared in OnDestroy. Colour lookups return white for
 * an out-of-range index. The last two track slots are kept for the end track and the start track.
 */
using UnityEngine;

/// <summary>
/// CommonResource
/// </summary>
public class CommonResource : MonoBehaviour {

	public Color[] rareColor;
	public Color[] bgColors;
	public GameObject[] prefabObs; // ob:obstacles
	public GameObject[] prefabTracks; // track: battle ground
	
	public static CommonResource instance;

	// Use this for initialization
    void Awake() {
        instance = this;
    }

    /// <summary>
    /// 销毁时 CommonResource.instance 置为 null
    /// </summary>
    void OnDestroy() {
        instance = null;
    }

	public Color GetRareColor(int index)
	{
		if (index >=0 && index < rareColor.Length)
			return rareColor[index];
		
		return Color.white;
	}
	
	public Color GetBgColor(int index)
	{
		if (index >=0 && index < bgColors.Length)
			return bgColors[index];
		
		return Color.white;
	}

	public GameObject CreateEndTrack()
	{		
		// The end track is the last prefab and the start track the one before it, so at least two
		// track prefabs are needed for both calls to work.
		return Instantiate(prefabTracks[prefabTracks.Length-1]);
	}

	public GameObject CreateStartTrack ()
	{
		return Instantiate(prefabTracks[prefabTracks.Length-2]);
	}
	
	public GameObject CreateTrack(int idx)
	{
		return Instantiate(prefabTracks[idx]);
	}
	
}
