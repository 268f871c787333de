/*
 * Builds a tab bar in Start. For each tab prefab it clones a content object under content and a
 * toggle under tabs, places the toggles side by side, and joins every toggle to this object's
 * ToggleGroup. Each content object receives its title texts, toggle, index and init parameter as
 * Lua messages if it has a LuaBehaviour, or as Unity SendMessage calls otherwise. Toggle changes
 * show or hide the content, swap the visible labels, play a switch sound and send activate and
 * deactivate notices. Prefabs and parameters added after Start are never built.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuTab : MonoBehaviour {

    [System.NonSerialized]
    public object value;

    public GameObject[] prefabTabs;
	public GameObject prefabTabToggle;
	public GameObject tabs;
    public GameObject content;

    List<GameObject> tabInstances = new List<GameObject>();
    List<GameObject> tabContents = new List<GameObject>();

    /// <summary>
    /// Keyed by the tab index assigned in AddTabPrefab. Prefabs set in the inspector have no entry
    /// and get a null parameter.
    /// </summary>
    Dictionary<int, object> prefabInitParams = new Dictionary<int, object>();

    /// <summary>
    /// The first selection is the default one made at the end of Start, and it plays no sound.
    /// </summary>
    bool isFirstTabSound = true;

	// Use this for initialization
	protected void Start () {
        ToggleGroup c_group = GetComponent<ToggleGroup>();
        int indexer = 0;
        if (prefabTabs != null) {
			for(int i =0;i < prefabTabs.Length;i++)
			{
                GameObject prefab = prefabTabs[i];
                GameObject go = Instantiate(prefab);
                go.transform.SetParent(content.transform, false);

			    tabContents.Add(go);
                go.SetActive(true);
				
				GameObject instance = Instantiate(prefabTabToggle);
                instance.transform.SetParent(tabs.transform, false);
                RectTransform trans = instance.GetComponent<RectTransform>();
			    Vector2 newPos = trans.anchoredPosition;
			    // Each toggle moves right by its own width times its index. With 100-wide toggles,
			    // the third one sits 200 to the right of the prefab position.
			    newPos.x += indexer * trans.sizeDelta.x;
			    trans.anchoredPosition = newPos;
			    ++indexer;
				
                Toggle toggle = instance.GetComponent<Toggle>();
                toggle.group = c_group;

                Text[] texts = instance.GetComponentsInChildren<Text>();
                lua.LuaBehaviour lbehav = go.GetComponent<lua.LuaBehaviour>();
                if (lbehav != null) {
                    lbehav.SendLuaMessage("SetTabTitle", texts);
                    lbehav.SendLuaMessage("SetAssociatedTab", toggle);
                } else {
                    // Unlike the other messages, SetTabTitle is sent without DontRequireReceiver,
                    // so Unity reports an error if the content has no such handler.
                    go.SendMessage("SetTabTitle", texts);
                    go.SendMessage("SetAssociatedTab", toggle, SendMessageOptions.DontRequireReceiver);
                }

                object initParam = null;
                // A missing key leaves initParam null, and null is still sent to the tab.
                prefabInitParams.TryGetValue(i, out initParam);

                if (lbehav != null) {
                    lbehav.SendLuaMessage("InitTabNum", i);
                    lbehav.SendLuaMessage("InitTabWithValue", initParam);
                } else {
                    go.SendMessage("InitTabNum", i, SendMessageOptions.DontRequireReceiver);
                    go.SendMessage("InitTabWithValue", initParam, SendMessageOptions.DontRequireReceiver);
                }

                toggle.onValueChanged.AddListener((changed) => {
                    // The visibility is read before it changes. Deactivate is sent only if the
                    // content was showing, and activate only if it was hidden.
                    bool activeself = go.activeInHierarchy;
                    if (!changed && activeself) {
                        if (lbehav != null) {
                            lbehav.SendLuaMessage2("OnTabChangeDeactive");
                        } else {
                            go.SendMessage("OnTabChangeDeactive", SendMessageOptions.DontRequireReceiver);
                        }
                    }

                    if (activeself != changed) {
                        go.SetActive(changed);
                    }

                    // The label under toggle.graphic shows while the tab is selected, and every
                    // other label shows while it is not.
                    foreach (Text text in toggle.GetComponentsInChildren<Text>()) {
                        if (text == toggle.graphic.GetComponentInChildren<Text>())
                            text.enabled = changed;
                        else
                            text.enabled = !changed;
                    }

                    if (changed) {
                        if (isFirstTabSound) {
                            isFirstTabSound = false;
                        } else {
                            AudioField.Play("s_screen_shift");
                        }
                        if (!activeself) {
                            if (lbehav != null) {
                                lbehav.SendLuaMessage2("OnTabChangeActive");
                            } else {
                                go.SendMessage("OnTabChangeActive", SendMessageOptions.DontRequireReceiver);
                            }
                        }
                    }
                });

				this.tabInstances.Add(instance);

				// 选中当前的tab
                go.SetActive(i == 0);
			}

            // 默认选中第一个tab
            if (tabs.transform.childCount > 0) {
                // Turning this toggle on fires the listener if it was off. Because tab 0's content
                // is already active, that first pass sends no OnTabChangeActive and only uses up
                // the silent-first-sound flag.
                Toggle t = tabs.transform.GetChild(0).GetComponent<Toggle>();
                t.isOn = true;
            }
		}
	}

    /// <summary>
    /// Takes effect only if called before Start builds the tabs.
    /// </summary>
    public void ClearTabPrefabs() {
        this.prefabTabs = null;
        prefabInitParams.Clear();
    }

    public void AddTabPrefab(GameObject prefab, object param) {
        List<GameObject> list = new List<GameObject>();
        if (prefabTabs != null) {
            list.AddRange(prefabTabs);
        }
        
        list.Add(prefab);
        
        this.prefabTabs = list.ToArray();
        // The parameter is keyed to the new last index, so it matches the i used in Start.
        prefabInitParams.Add(prefabTabs.Length - 1, param);
    }

    public GameObject GetTabObject(int index) {
        // Index counts toggle children of tabs, and the toggle object is returned, not the
        // content.
        return tabs.transform.GetChild(index).gameObject;
    }

    public void SetTabActive(int index) {
        // The ToggleGroup turns the other toggles off, and each listener shows or hides its
        // content.
        tabs.transform.GetChild(index).GetComponent<Toggle>().isOn = true;
    }

    public void CloseTab() {
        Destroy(gameObject);
    }
}
