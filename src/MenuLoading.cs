/*
 * Instantiates the UI/P_InstantLoading prefab through ResMgr and hands the clone back to the
 * caller.
 */
using UnityEngine;
using lua;
using m;

public class MenuLoading : MonoBehaviour {

    public static GameObject ShowLoading() {
        GameObject loadingUI = Instantiate(ResMgr.LoadObject("UI/P_InstantLoading")) as GameObject;
        return loadingUI;
    }
}
