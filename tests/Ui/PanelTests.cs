/*
 * Covers the panel lifecycle and smaller UI pieces. The panel tests open a named view prefab
 * through UiWorld.Open with a mediator type, a layer and a Lua script whose onShow and onHide run
 * against the mediator, then read results back through the mediator's controller and children. The
 * HUD, toast and fly-text tests run inside UiWorld.WithHotfixTicker and check ordering, placement
 * and pooling. The rest drive single components and the rich-text parser directly.
 */
using game.ai.client;
using game.ai.entity;
using game.manager;
using game.mediator;
using game.mediator.enums;
using game.ui;
using mono.ui.elements;
using pure.lua;
using pure.ui;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class PanelTests
{
    [Fact]
    public void Panel_opens_by_name_with_its_lua_sets_and_reads_widgets_draws_and_closes()
    {
        UiWorld.Ready();
        var view = UiWorld.Prefab("Assets/Res/UI/Shop.prefab", "ShopView", typeof(mono.ui.PPanel));
        UiWorld.Child(view, "Title", typeof(PText));
        var label = UiWorld.Child(view, "Gold", typeof(UILabel)).GetComponent<UILabel>();
        label.prefab = UiWorld.Child(UiWorld.templates, "GoldText", typeof(PText));
        // The trailing Sale is the obj argument onShow receives; Lua writes it to Title and reads
        // it back into title, so both the widget and the controller should hold Sale.
        var med = UiWorld.Open("Shop", MediatorType.Base, "Top",
            "function P:onShow(obj) self.med:SetString('Title', obj); self.med:SetString('Gold', '120'); self.title = self.med:GetString('Title') end\n" +
            "function P:onHide() self.hidden = true end", "Sale");
        // Waiting for the GoldText clone shows the label has instantiated its prefab before its
        // text is checked.
        Assert.True(Engine.FramesUntil(() => med.active && med.view.transform.Find("Gold/GoldText(Clone)")));
        EngineLoop.Frame();
        Assert.Same(CanvasManager.uiGroup.GetLayerByName("Top").transform, med.transform.parent);
        Assert.Equal("Sale", med.controller.Get<string>("title"));
        Assert.Equal("Sale", med.GetString("Title"));
        Assert.Equal("120", med.FindChild("Gold").GetComponentInChildren<PText>().text);
        // Opened on the Top layer, the panel's depth is expected to equal that layer's depth, a
        // difference of 0.
        Assert.Equal(0, med.depth - CanvasManager.uiGroup.GetLayerByName("Top").depth);

        PanelManager.Close("Shop");
        Assert.True(Engine.FramesUntil(() => !med.active));
        Assert.False(med.view.activeSelf);
        // Only onHide sets hidden, so true here means closing ran the Lua hide hook.
        Assert.True(med.controller.Get<bool>("hidden"));
        Assert.False(PanelManager.IsPanelOpen("Shop"));
    }

    [Fact]
    public void Lua_view_api_fills_a_pane_from_a_list_and_relays_clicks()
    {
        UiWorld.Ready();
        var view = UiWorld.Prefab("Assets/Res/UI/Bag.prefab", "BagView", typeof(mono.ui.PPanel));
        // Sort is a bare clickable that the Lua listener binds to by child name.
        UiWorld.Child(view, "Sort", typeof(PClickable_Dll.Runtime));
        var pane = UiWorld.Child(view, "List", typeof(ItemPane), typeof(GridLayoutAlign)).GetComponent<ItemPane>();
        var cell = UiWorld.Child(UiWorld.templates, "Cell");
        UiWorld.Child(cell, "Name", typeof(PText));
        // The pane's private skin list gets one cell with a Name text, used for each row.
        typeof(ItemPane_Dll).GetField("_skinList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(pane, new[] { cell });
        var med = UiWorld.Open("Bag", MediatorType.Free, "Base",
            "function P:onShow() local s = self\n" +
            "  s.med:AddListener('Sort', CS.pure.ui.UIEventType.Click, function(n) s.sorted = n end)\n" +
            "  s.med:SetPaneFactory('List', {draw = function(t, item, data) item:SetString('Name', data.name) end})\n" +
            "  s.med:SetList('List', {{name = 'apple'}, {name = 'pear'}}, false) end");
        Assert.True(Engine.FramesUntil(() => med.active && med.FindChild("List").GetComponentsInChildren<PText>().Length == 2));
        var names = med.FindChild("List").GetComponentsInChildren<PText>();
        Assert.Equal(new[] { "apple", "pear" }, new[] { names[0].text, names[1].text });
        med.FindChild("Sort").GetComponent<PClickable_Dll>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
        // The listener's first argument is the clicked child's name, so sorted ends up as Sort.
        Assert.Equal("Sort", med.controller.Get<string>("sorted"));
        PanelManager.Close("Bag");
        Assert.True(Engine.FramesUntil(() => !med.active));
    }

    [Fact]
    public void String_closure_cleared_on_a_path_never_set_ignores_clicks_on_the_child()
    {
        UiWorld.Ready();
        var view = UiWorld.Prefab("Assets/Res/UI/Gift.prefab", "GiftView", typeof(mono.ui.PPanel));
        var pane = UiWorld.Child(view, "List", typeof(ItemPane), typeof(GridLayoutAlign)).GetComponent<ItemPane>();
        var cell = UiWorld.Child(UiWorld.templates, "GiftCell");
        UiWorld.Child(cell, "More", typeof(dl.ui.ExtraClickable));
        typeof(ItemPane_Dll).GetField("_skinList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(pane, new[] { cell });
        // The cell's More child gets AddStringClosure with false on a path never given a closure;
        // the test passes if the click below then returns without an exception.
        var med = UiWorld.Open("Gift", MediatorType.Free, "Base",
            "function P:onShow() self.med:SetPaneFactory('List', {draw = function(t, item) item:AddStringClosure('More', false) end})\n" +
            "  self.med:SetList('List', {{}}, false) end");
        dl.ui.ExtraClickable more = null;
        Assert.True(Engine.FramesUntil(() => med.active && (more = med.FindChild("List").GetComponentInChildren<dl.ui.ExtraClickable>())));
        more.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
        PanelManager.Close("Gift");
        Assert.True(Engine.FramesUntil(() => !med.active));
    }

    /// <summary>
    /// A minimal IHud: HudManager sorts by depth and moves transform among its siblings.
    /// </summary>
    class Hud : IHud
    {
        public float depth { get; set; }
        public RectTransform transform { get; set; }
    }

    [Fact]
    public void Huds_are_ordered_as_siblings_by_depth_each_post_tick()
    {
        UiWorld.Ready();
        UiWorld.WithHotfixTicker(() =>
        {
            HudManager.layer = CanvasManager.sceneGroup.GetChildAt(0);
            // Depths 5, 1 and 3 sort ascending to hud1, hud2, hud0, giving the sibling indexes 0,
            // 1 and 2 asserted below.
            var huds = new[] { 5f, 1f, 3f };
            var list = new Hud[3];
            for (int i = 0; i < 3; i++)
            {
                list[i] = new Hud { depth = huds[i], transform = (RectTransform)new GameObject("hud" + i, typeof(RectTransform)).transform };
                // Each HUD is parented to the HUD panel before Show, so the sort orders siblings
                // under one parent.
                list[i].transform.SetParent(HudManager.panel, false);
                HudManager.Show(list[i]);
            }
            // Waiting until hud1 comes first gives the post tick time to run; the other two are
            // then checked at once.
            Assert.True(Engine.FramesUntil(() => list[1].transform.GetSiblingIndex() == 0));
            Assert.Equal(1, list[2].transform.GetSiblingIndex());
            Assert.Equal(2, list[0].transform.GetSiblingIndex());
            foreach (var h in list)
            {
                HudManager.Hide(h);
                Object.DestroyImmediate(h.transform.gameObject);
            }
        });
    }

    [Fact]
    public void Toast_shows_its_text_on_the_ui_root_at_the_reference_then_goes_back_to_the_pool_on_clear()
    {
        UiWorld.Ready();
        UiWorld.WithHotfixTicker(() =>
        {
            var prefab = UiWorld.Prefab("Assets/Res/UI/Toast.prefab", "Toast");
            UiWorld.Child(prefab, "Text", typeof(PText));
            // The toast is shown with the text Saved, the prefab path and an anchored position of
            // (10, 20), all checked below.
            LogManager.Log(7, "Saved", "Assets/Res/UI/Toast.prefab", new Vector2(10, 20));
            Transform toast = null;
            // The copy is looked up under the UI root by its clone name and must be active.
            Assert.True(Engine.FramesUntil(() => (toast = CanvasManager.uiRoot.Find("Toast(Clone)")) && toast.gameObject.activeSelf));
            Assert.Equal("Saved", toast.GetComponentInChildren<PText>().text);
            Assert.Equal(new Vector2(10, 20), ((RectTransform)toast).anchoredPosition);
            LogManager.Clear();
            // Clear is checked with no frames waited, so the hiding must happen inside the call.
            Assert.False(toast.gameObject.activeInHierarchy);
        });
    }

    [Fact]
    public void Lua_fly_text_puts_its_style_and_value_on_the_float_text_layer_then_pools_them()
    {
        UiWorld.Ready();
        UiWorld.WithHotfixTicker(() =>
        {
            var cam = new GameObject("cam").AddComponent<Camera>();
            cam.transform.position = new Vector3(0, 0, -10);
            // The fly text needs a main camera; it is reset to null during cleanup.
            SceneCenter.mainCamera = cam;
            UiWorld.Prefab("Assets/Res/UI/Fly/Style.prefab", "Style", typeof(PBloodText));
            UiWorld.Prefab("Assets/Res/UI/Fly/Num.prefab", "Num", typeof(PText));
            LuaManager.luaState.DoString("CS.game.lua.BridgeCallEntity.Create(9101) CS.game.lua.BridgeCallEntity.Create(9102)");
            // Only the target entity, 9102, gets server data before the fly call.
            EntityManager.Find<LuaEntity>(9102).Attach(new Aux_ServerData());
            // The outer style prefab hosts the list entries; the Num entry is expected as
            // Num(Clone) inside the Style clone, with the text -42.
            LuaManager.luaState.DoString("CS.game.ui.FlyTextManager.Fly(9101, 9102, {style = 'Assets/Res/UI/Fly/Style.prefab', " +
                "list = {{style = 'Assets/Res/UI/Fly/Num.prefab', valueType = 2, value = '-42'}}})");
            var layer = CanvasManager.sceneGroup.GetLayerByName("FloatText").transform;
            Transform fly = null;
            Assert.True(Engine.FramesUntil(() => (fly = layer.Find("Style(Clone)")) && fly.gameObject.activeSelf));
            Assert.Equal("-42", fly.Find("Num(Clone)").GetComponent<PText>().text);
            // Waiting until the style copy is inactive shows it is put away after playing rather
            // than kept on screen.
            Assert.True(Engine.FramesUntil(() => !fly.gameObject.activeInHierarchy));
            EntityManager.Remove(EntityManager.Find<LuaEntity>(9101));
            EntityManager.Remove(EntityManager.Find<LuaEntity>(9102));
            Object.DestroyImmediate(cam.gameObject);
            SceneCenter.mainCamera = null;
        });
    }

    [Fact]
    public void Fading_a_list_with_no_cells_still_calls_back()
    {
        UiWorld.Ready();
        var go = new GameObject("EmptyList", typeof(RectTransform));
        var pane = go.AddComponent<ItemPane>();
        var called = false;
        // The pane has no cells, so the fade has nothing to act on; the callback must still fire.
        go.AddComponent<mono.ui.GridFadeEffect>().Fade(pane, CellFade_Dll.CellInOut.Out, () => called = true);
        // done records whether called turned true, and the object is destroyed before the
        // assertion.
        var done = Engine.FramesUntil(() => called, 1000);
        Object.DestroyImmediate(go);
        Assert.True(done);
    }

    [Fact]
    public void Rich_text_link_with_slashes_in_its_address_becomes_a_link_tag_showing_its_text()
    {
        // The href value contains slashes; the parser must still end the tag at >, keep only go as
        // visible text, and report one tag.
        var shown = HtmlParser.Parse(null, "ab<a href=http://x/y>go</a>cd", out var tags);
        Assert.Equal("abgocd", shown);
        Assert.Single(tags);
    }

    [Fact]
    public void Text_print_given_new_text_mid_print_reports_the_end_once()
    {
        UiWorld.Ready();
        var go = new GameObject("print", typeof(RectTransform), typeof(AudioSource));
        var label = UiWorld.Child(go, "Label", typeof(PText)).GetComponent<PText>();
        var print = go.AddComponent<mono.ui.TextPrint>();
        // With a 0.02 interval, waiting for two characters leaves abcdef only partly printed when
        // the new text arrives.
        print.interval = 0.02f;
        var ends = 0;
        print.AddListener((string n) => ends++);
        print.text = "abcdef";
        Assert.True(Engine.FramesUntil(() => label.text.Length >= 2));
        print.text = "uvwxyz";
        // Replacing the text mid-print must produce exactly one end report: a second one is waited
        // for up to 500 frames and must not come, and the label ends showing the new text in full.
        Assert.True(Engine.FramesUntil(() => ends > 0));
        Assert.False(Engine.FramesUntil(() => ends > 1, 500));
        Assert.Equal("uvwxyz", label.text);
        Object.DestroyImmediate(go);
    }

    [Fact]
    public void Ui_effect_played_again_while_playing_leaves_no_instance_shown_after_its_duration()
    {
        UiWorld.Ready();
        var go = new GameObject("effect", typeof(RectTransform));
        var effect = go.AddComponent<mono.ui.UIEffect>();
        effect.prefab = UiWorld.Child(UiWorld.templates, "Spark");
        effect.duration = 0.1f;
        effect.Play();
        // The second Play comes while the first is still running.
        effect.Play();
        Assert.True(Engine.FramesUntil(() => !effect.playing));
        // Once playing ends, the effect's first child must have no children left.
        Assert.Equal(0, go.transform.GetChild(0).childCount);
        Object.DestroyImmediate(go);
    }
}
