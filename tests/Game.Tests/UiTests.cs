/*
 * Tests for the tab menu, for several PlayMaker UI actions, for the size helpers and for the
 * callback indexer. Tab stands in for a tab page: each message it receives appends a short code to
 * its log, so one string records the order and arguments of the setup and switch calls. Go and
 * Menu build the menu from plain GameObjects. Enter runs a single FSM action the way entering a
 * state would. The Lua variant checks the same sequence through a script module's log table.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using lua;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

/// <summary>
/// Log codes: T plus the number of texts passed, A for the toggle link, N plus the tab index, V
/// plus the value, a minus sign plus activeSelf on deactivation, and a plus sign on activation.
/// </summary>
class Tab : MonoBehaviour
{
    public string log = "";
    void SetTabTitle(Text[] t) => log += "T" + t.Length;
    void SetAssociatedTab(Toggle t) => log += "A";
    void InitTabNum(int i) => log += "N" + i;
    void InitTabWithValue(object v) => log += "V" + v;
    void OnTabChangeDeactive() => log += "-" + gameObject.activeSelf;
    void OnTabChangeActive() => log += "+";
}

public class UiTests
{
    /// <summary>
    /// A root object starts inactive, which lets it act as a prefab template. A child starts active
    /// under its parent.
    /// </summary>
    static GameObject Go(string n, Transform p = null)
    {
        var go = new GameObject(n, typeof(RectTransform));
        go.SetActive(p != null);
        go.transform.SetParent(p, false);
        return go;
    }

    static MenuTab Menu(string lua)
    {
        var tab = Go("t");
        tab.AddComponent<Tab>();
        if (lua != null)
            tab.AddComponent<LuaBehaviour>().luaScript = lua;
        var tg = Go("tg");
        // The "on" text is the toggle graphic, so it is shown while the tab is selected. The "off"
        // text is a separate child.
        tg.AddComponent<Toggle>().graphic = Go("on", tg.transform).AddComponent<Text>();
        Go("off", tg.transform).AddComponent<Text>();
        var m = Go("m").AddComponent<MenuTab>();
        m.gameObject.AddComponent<ToggleGroup>();
        m.prefabTabToggle = EngineHost.Prefab(tg);
        m.tabs = Go("tabs", m.transform);
        m.content = Go("c", m.transform);
        m.prefabTabs = new[] { EngineHost.Prefab(tab) };
        // Together with prefabTabs this yields two tabs. The expected logs show the array entry as
        // tab 0 with no value and this call as tab 1 with value 7.
        m.AddTabPrefab(m.prefabTabs[0], 7);
        m.gameObject.SetActive(true);
        EngineHost.Step();
        return m;
    }

    [Fact]
    public void MenuTabBuildsAndSwitches()
    {
        Scene.Clear();
        var played = "";
        // Any sound requested through AudioField is recorded by id. Returning null means nothing
        // is actually played.
        new GameObject("a").AddComponent<AudioField>().getAudioConfig = id => { played += id; return null; };
        var m = Menu(null);
        var c = m.content.GetComponentsInChildren<Tab>(true);
        // The second tab toggle is placed at x = 100.
        Assert.Equal(100, ((RectTransform)m.GetTabObject(1).transform).anchoredPosition.x);
        m.SetTabActive(1);
        Assert.Equal("s_screen_shift", played);
        // Tab 0 gets its deactivate call while it is still active (True), and only afterwards is
        // it hidden.
        Assert.Equal("T2AN0V-True", c[0].log);
        Assert.Equal("T2AN1V7+", c[1].log);
        var texts = m.GetTabObject(0).GetComponentsInChildren<Text>();
        // After switching, tab 0 shows its "off" text and hides its "on" text, and its page is no
        // longer active.
        Assert.True(!texts[0].enabled && texts[1].enabled && !c[0].isActiveAndEnabled);
    }

    [Fact]
    public void MenuTabLuaAddClose()
    {
        Scene.Boot();
        var m = Menu("Tests.Tab");
        m.SetTabActive(1);
        Assert.Equal("bTitletedTabTabNum0hValuebTitletedTabTabNum1hValue7activeActive", ((LuaTable)Init.luaVm.Require("Tests.Tab"))["log"]);
        // A null prefab is rejected while prefabTabs holds an entry. After ClearTabPrefabs the
        // same call passes.
        Assert.Throws<System.ArgumentException>(() => { m.prefabTabs = new GameObject[1]; m.AddTabPrefab(null, 1); });
        m.ClearTabPrefabs();
        m.AddTabPrefab(null, 1);
        m.CloseTab();
        EngineHost.Step();
        // The menu is destroyed on the Step after CloseTab, and Unity's equality then treats it as
        // null.
        Assert.True(m == null);
    }

    static T Enter<T>(GameObject owner, T a) where T : FsmStateAction
    {
        // Assigns an FSM owned by owner before OnEnter, so the action has a target object to
        // resolve.
        a.Fsm = new Fsm(owner);
        a.OnEnter();
        return a;
    }

    [Fact]
    public void CanvasGroupAction()
    {
        var g = new GameObject("g").AddComponent<CanvasGroup>();
        // An IsNone bool leaves interactable at its default of true, while the explicit false is
        // applied to blocksRaycasts.
        var a = Enter(g.gameObject, new SetCanvasGroup { alpha = .5f, interactable = new FsmBool { IsNone = true }, blocksRaycasts = false });
        Assert.True(a.Finished && g.alpha == .5f && g.interactable && !g.blocksRaycasts);
    }

    [Fact]
    public void ImageColorAction()
    {
        var i = new GameObject("g").AddComponent<Image>();
        Assert.True(Enter(i.gameObject, new SetImageColor { color = Color.red }).Finished);
        Assert.Equal(Color.red, i.color);
    }

    [Fact]
    public void ActionsEveryFrameNoTarget()
    {
        var g = new GameObject("g").AddComponent<CanvasGroup>();
        var c = Enter(g.gameObject, new SetCanvasGroup { alpha = .5f, everyFrame = true });
        // With everyFrame set, the action stays unfinished and each OnUpdate applies the current
        // alpha value again.
        c.alpha.Value = .2f;
        c.OnUpdate();
        Assert.False(c.Finished);
        Assert.Equal(.2f, g.alpha);
        // If there is no target component, or no owner at all, the action finishes at once even
        // with everyFrame.
        Assert.True(Enter(new GameObject("e"), new SetCanvasGroup { everyFrame = true }).Finished);
        Assert.True(Enter(null, new SetImageColor { everyFrame = true }).Finished);
    }

    [Fact]
    public void ParentAction()
    {
        var p = new GameObject("p");
        p.transform.position = Vector3.right;
        var go = new GameObject("g");
        // Parenting with worldPositionStays false keeps the local position at zero, so the object
        // lands at p's world position (1, 0, 0). The later reparentings keep that world position.
        Enter(go, new SetParent2 { parent = p, worldPositionStays = false });
        Enter(go, new SetParent2 { parent = new GameObject("q"), worldPositionStays = true });
        Enter(go, new SetParent2 { parent = (GameObject)null, worldPositionStays = true });
        Assert.Null(go.transform.parent);
        Assert.Equal(Vector3.right, go.transform.position);
    }

    [Fact]
    public void UIHelperResizes()
    {
        var r = (RectTransform)Go("r", Go("p").transform).transform;
        r.pivot = new Vector2(.25f, 1);
        UIHelper.SetWidth(r, 140);
        UIHelper.SetHeight(r, 60);
        // With pivot (0.25, 1), width 140 and height 60 must still give an area of 8400.
        Assert.Equal(140 * 60, UIHelper.GetWidth(r) * UIHelper.GetHeight(r));
        r.anchorMax = Vector2.one;
        // Once the anchors are stretched, SetSize must still produce an exact 50 by 30 rect and
        // reset the anchored position to zero.
        UIHelper.SetSize(r, new Vector2(50, 30));
        Assert.Equal(new Vector2(50, 30), r.rect.size);
        Assert.Equal(Vector2.zero, r.anchoredPosition);
    }

    [Fact]
    public void IndexerSetCallsBack()
    {
        var log = "";
        var ix = new Indexer<int>(4, (i, v) => log += $"{i}{v}");
        ix.Add(1);
        ix.Add(2);
        // Add does not call the callback. Only the indexer setter does, passing index 1 and value
        // 5, which gives "15".
        ix[1] = 5;
        Assert.Equal("15", log);
        Assert.Equal(new[] { 1, 5 }, ix);
    }
}
