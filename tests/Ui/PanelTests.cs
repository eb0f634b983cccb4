using System.IO;
using game.ai.entity;
using game.manager;
using game.mediator;
using game.mediator.enums;
using game.mediator.setting;
using game.ui;
using mono.ui.elements;
using pure.database.tree;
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
        var view = UiWorld.Prefab("Assets/Res/UI/Shop.prefab", "ShopView", typeof(PPanel_Dll.Runtime));
        UiWorld.Child(view, "Title", typeof(PText));
        var label = UiWorld.Child(view, "Gold", typeof(UILabel)).GetComponent<UILabel>();
        label.prefab = UiWorld.Child(view, "GoldText", typeof(PText));
        File.WriteAllText(Path.Combine(UiWorld.luaDir, "ShopPanel.lua"),
            "local P = {}\nfunction P.create() local o = {} for k, v in pairs(P) do o[k] = v end return o end\n" +
            "function P:onInit(med) self.med = med end\n" +
            "function P:onShow(obj) self.med:SetString('Title', obj); self.med:SetString('Gold', '120'); self.title = self.med:GetString('Title') end\n" +
            "function P:onHide() self.hidden = true end\nreturn P");
        var t = new UiWorld.Tree();
        var bytes = t.Bytes(t.Node(typeof(PanelSetting_Root), new object[0],
            t.Node(typeof(PanelSetting_Module), new object[] { "module", "shop" },
                t.Node(typeof(PanelSetting_Panel), new object[] { "mediatorName", "Shop", "mediatorType", MediatorType.Base, "layer", "Top", "prefab", "Assets/Res/UI/Shop.prefab" },
                    t.Node(typeof(PanelSetting_Lua), new object[] { "luaFile", "ShopPanel", "showPhase", ShowHidePhase.BeforeFade })))));
        PanelManager.ParseRoot(Bin2Tree.Read<PanelSetting_Root>(bytes, "PanelManager"));

        var med = PanelManager.Open("Shop", "Sale");
        Assert.True(Engine.FramesUntil(() => med.active && med.view.transform.Find("Gold/GoldText(Clone)")));
        EngineLoop.Frame();
        Assert.Same(CanvasManager.uiGroup.GetLayerByName("Top").transform, med.transform.parent);
        Assert.Equal("Sale", med.controller.Get<string>("title"));
        Assert.Equal("Sale", med.GetString("Title"));
        Assert.Equal("120", med.FindChild("Gold").GetComponentInChildren<PText>().text);
        Assert.Equal(0, med.depth - CanvasManager.uiGroup.GetLayerByName("Top").depth);

        PanelManager.Close("Shop");
        Assert.True(Engine.FramesUntil(() => !med.active));
        Assert.False(med.view.activeSelf);
        Assert.True(med.controller.Get<bool>("hidden"));
        Assert.False(PanelManager.IsPanelOpen("Shop"));
    }

    class Hud : IHud
    {
        public float depth { get; set; }
        public RectTransform transform { get; set; }
    }

    [Fact]
    public void Huds_are_ordered_as_siblings_by_depth_each_post_tick()
    {
        UiWorld.Ready();
        HotfixTicker.Start();
        HudManager.layer = CanvasManager.sceneGroup.GetChildAt(0);
        var huds = new[] { 5f, 1f, 3f };
        var list = new Hud[3];
        for (int i = 0; i < 3; i++)
        {
            list[i] = new Hud { depth = huds[i], transform = (RectTransform)new GameObject("hud" + i, typeof(RectTransform)).transform };
            list[i].transform.SetParent(HudManager.panel, false);
            HudManager.Show(list[i]);
        }
        Assert.True(Engine.FramesUntil(() => list[1].transform.GetSiblingIndex() == 0));
        Assert.Equal(1, list[2].transform.GetSiblingIndex());
        Assert.Equal(2, list[0].transform.GetSiblingIndex());
        foreach (var h in list)
        {
            HudManager.Hide(h);
            Object.DestroyImmediate(h.transform.gameObject);
        }
    }

    [Fact]
    public void Toast_shows_its_text_on_the_ui_root_at_the_reference_then_goes_back_to_the_pool_on_clear()
    {
        UiWorld.Ready();
        HotfixTicker.Start();
        var prefab = UiWorld.Prefab("Assets/Res/UI/Toast.prefab", "Toast");
        UiWorld.Child(prefab, "Text", typeof(PText));
        LogManager.Log(7, "Saved", "Assets/Res/UI/Toast.prefab", new Vector2(10, 20));
        Transform toast = null;
        Assert.True(Engine.FramesUntil(() => (toast = CanvasManager.uiRoot.Find("Toast(Clone)")) && toast.gameObject.activeSelf));
        Assert.Equal("Saved", toast.GetComponentInChildren<PText>().text);
        Assert.Equal(new Vector2(10, 20), ((RectTransform)toast).anchoredPosition);
        LogManager.Clear();
        Assert.False(toast.gameObject.activeInHierarchy);
    }
}
