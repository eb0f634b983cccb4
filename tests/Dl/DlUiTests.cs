/*
 * UI tests that build panel prefabs and templates through UiWorld, open panels whose Lua drives
 * components, and pump frames with Engine.FramesUntil until the expected state appears. One test
 * drives gray and transparency components from a panel's onShow, one feeds a boss through
 * MonsterSync into MapManager, and one presses an ExtraClickable directly. Listeners, panels and
 * objects are released before the asserts where the test creates them.
 */
using dl.UI;
using game.mediator;
using game.mediator.enums;
using game.ui;
using pure.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("engine")]
public class DlUiTests
{
    [Fact]
    public void Panel_lua_greys_a_button_and_fades_a_group_through_the_renderer()
    {
        UiWorld.Ready();
        var view = UiWorld.Prefab("Assets/Res/UI/DlGray.prefab", "DlGrayView", typeof(mono.ui.PPanel));
        // The BuySkin template combines a GrayButton with a PButton; its Icon child is the only
        // GrayImage listed in the button's components, so only that image is grayed.
        var skin = UiWorld.Child(UiWorld.templates, "BuySkin", typeof(GrayButton), typeof(mono.ui.PButton));
        var icon = UiWorld.Child(skin, "Icon", typeof(mono.ui.PImage), typeof(GrayImage)).GetComponent<GrayImage>();
        icon.grayMaterial = new Material(Shader.Find("UI/Gray"));
        skin.GetComponent<GrayButton>().components = new GrayComponent[] { icon };
        var buy = UiWorld.Child(view, "Buy", typeof(mono.ui.UIButton), typeof(UIGray)).GetComponent<mono.ui.UIButton>();
        (buy.prefab, buy.labelType) = (skin, 0);
        var fade = UiWorld.Child(view, "Fade", typeof(UITransparent));
        UiWorld.Child(fade, "Icon", typeof(Image));
        // onShow sets Buy to false, which should gray and disable it, and sets Fade to 0.5, which
        // should become the alpha of the image under the Fade group.
        var med = UiWorld.Open("DlGray", MediatorType.Base, "Top",
            "function P:onShow(obj) self.med:SetBool('Buy', false); self.med:SetFloat('Fade', 0.5) end", "x");
        // Waits until the panel is active and the instantiated gray button reports false.
        Assert.True(Engine.FramesUntil(() => med.active && !med.FindChild("Buy").GetComponentInChildren<GrayButton>().GetValue()));
        Assert.False(med.FindChild("Buy").GetComponentInChildren<Selectable>().interactable);
        // Material changes reach the canvas renderer only after a later frame, so this check waits
        // as well.
        Assert.True(Engine.FramesUntil(() => med.FindChild("Buy").GetComponentInChildren<mono.ui.PImage>().canvasRenderer.material?.shader == Shader.Find("UI/Gray")));
        Assert.Equal(0.5f, med.FindChild("Fade").GetComponentInChildren<Image>().color.a);
        PanelManager.Close("DlGray");
        Assert.True(Engine.FramesUntil(() => !med.active));
    }

    [Fact]
    public void Boss_mask_from_lua_puts_the_boss_on_the_map_and_follows_its_death()
    {
        UiWorld.Ready();
        UiWorld.Prefab("Assets/Res/UI/BossIcon.prefab", "BossIcon");
        var boss = new GameObject("boss");
        boss.transform.position = new Vector3(4, 0, 6);
        boss.AddComponent<mono.data.NpcPrefab>().id = 8801;
        var go = new GameObject("sync");
        go.SetActive(false);
        // MonsterSync is configured while inactive, so its group is in place when it activates.
        go.AddComponent<mono.boss.MonsterSync>().group = new[] { new mono.boss.MonsterSync.NpcGroup { npcInstance = boss, npcName = "Boss", icon = new pure.assetdb.AssetPtr { file = "Assets/Res/UI/BossIcon.prefab" } } };
        go.SetActive(true);
        var added = new System.Collections.Generic.List<game.ai.entity.ISceneObject>();
        // Only Add actions are recorded, so Single below proves the mask added exactly one map
        // entry.
        MapManager.OnEntityChanged onChange = (en, act) => { if (act == (int)MapManager.Action.Add) added.Add(en); };
        MapManager.AddListener(onChange);
        // Mask 2 shows the boss on the map; mask 0 is set afterwards.
        pure.lua.LuaManager.luaState.DoString("CS.mono.boss.BridgeMonsterSync.SetMask(2)");
        Assert.True(Engine.FramesUntil(() => added.Count > 0));
        var icon = added[0];
        // isAlive is read by reflection on the runtime type of the entry, since it is not declared
        // on ISceneObject.
        var alive = icon.GetType().GetProperty("isAlive");
        // Right after being added, the icon must report itself not alive; after the mask is reset
        // to 0 the same icon must report alive.
        var dead = !(bool)alive.GetValue(icon);
        pure.lua.LuaManager.luaState.DoString("CS.mono.boss.BridgeMonsterSync.SetMask(0)");
        MapManager.RemoveListener(onChange);
        MapManager.Remove(icon);
        Object.DestroyImmediate(go);
        Assert.True(dead);
        Assert.True((bool)alive.GetValue(icon));
        Assert.Single(added);
        Assert.Equal(game.ai.entity.EntityType.EMapIcon, icon.entityType);
        Assert.Equal(new Vector3(4, 0, 6), icon.position);
    }

    [Fact]
    public void Held_press_on_an_extra_clickable_tells_its_listener_one_long_press()
    {
        UiWorld.Ready();
        var go = new GameObject("press", typeof(RectTransform));
        var click = go.AddComponent<dl.ui.ExtraClickable>();
        click.type = dl.ui.ClickType.Press;
        // The press is held about ten times longer than the 0.02 s threshold, and exactly one
        // LongPress must still be reported.
        click.longPressTime = 0.02f;
        var presses = 0;
        // Codes arrive as strings, so the enum value is compared through its integer text.
        click.AddListener((string n, string code) => { if (code == ((int)dl.ui.ClickEvent.LongPress).ToString()) presses++; });
        click.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
        var start = Time.time;
        Engine.FramesUntil(() => Time.time > start + 0.2f);
        click.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
        Object.DestroyImmediate(go);
        Assert.Equal(1, presses);
    }
}
