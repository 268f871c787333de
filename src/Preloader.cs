/*
 * Carries per-level lists of resource paths set in the Inspector and hands them to ResCacheMgr
 * when the prefab wakes, so the level cache can preload them.
 */
using UnityEngine;
using System.Collections.Generic;


public class Preloader : MonoBehaviour {

	[System.Serializable]
	public class LevelRes
	{
        [HideInInspector]
        public string levelName;
        [HideInInspector]
        public List<string> objPaths;
	}

    // .obj 文件里存的还不见得是obj
    public static string[] _loadForAllSuffix = new string[] { ".tga", ".png"};

    public static bool enabled = true;

    public List<LevelRes> levelsRes;

    static bool created = false;

    /// <summary>
    /// Instantiates the P_Preloader prefab once per run; the static flag blocks repeats even if
    /// that instance is later destroyed.
    /// </summary>
    public static void Create()
    {
        if(!created)
        {
            Object obj = InstanceTemplate<ResCacheMgr>.instance.Load("P_Preloader", false);
            Object.Instantiate(obj);
            created = true;
        }
    }
    void Awake()
    {
        InstanceTemplate<ResCacheMgr>.instance.SetData(levelsRes);
    }
}
