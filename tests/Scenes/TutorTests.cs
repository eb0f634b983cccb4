using game.mediator;
using game.tutor;
using pure.lua;
using pure.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("engine")]
public class TutorTests
{
    [Fact]
    public void Lua_tutor_node_shows_the_arrow_on_a_registered_button_and_a_click_completes_it()
    {
        UiWorld.Ready();
        var skin = UiWorld.Prefab("Assets/Res/UI/TutorArrow.prefab", "Arrow", typeof(mono.tutor.TutorArrow));
        skin.GetComponent<TutorArrow_Dll>().trigger = UiWorld.Child(skin, "Hit", typeof(Image)).GetComponent<Image>();
        var panel = UiWorld.Child(CanvasManager.uiGroup.GetLayerByName("Base").transform.gameObject, "Shop");
        var buy = UiWorld.Child(panel, "Buy", typeof(PClickable_Dll.Runtime)).GetComponent<PClickable_Dll>();
        var clicked = 0;
        ((IUIClickable)buy).AddListener(n => clicked++);
        var reg = UiWorld.Child(panel, "Reg").AddComponent<mono.tutor.TutorRegButton>();
        reg.tutorKey = "shop_buy";
        reg.target = buy;

        LuaManager.luaState.DoString("tutor_node = {groupId = 4, guid = 41, tutorKey = 'shop_buy', prefab = 'Assets/Res/UI/TutorArrow.prefab', status = 0, maxCount = 1, description = 'Buy', duration = 0, extend = CS.UnityEngine.Vector2(0, 0), autoSize = false, shape = 0}\n" +
                                     "CS.game.tutor.ArrowQueue.Add(tutor_node)");
        UiWorld.WithHotfixTicker(() =>
        {
            GameObject arrow = null;
            Assert.True(Engine.FramesUntil(() => (arrow = FindArrow()) && arrow.activeSelf));
            Assert.Same(CanvasManager.uiGroup.GetLayerByName("Top").transform, arrow.transform.parent);
            arrow.GetComponentInChildren<PClickable_Dll>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
            Assert.Equal(1, clicked);
            Assert.False(arrow.activeSelf);
            Assert.Equal((int)game.lua.MissionStatus.Success, LuaManager.luaState.DoString<int>("return tutor_node.status"));
        });
        LuaManager.luaState.DoString("CS.game.tutor.ArrowQueue.RemoveGroup(4)");
        Object.DestroyImmediate(panel);
    }

    [Fact]
    public void A_register_made_again_after_its_panel_is_destroyed_is_the_one_found_by_its_key()
    {
        UiWorld.Ready();
        var layer = CanvasManager.uiGroup.GetLayerByName("Base").transform.gameObject;
        var first = UiWorld.Child(layer, "Bag");
        UiWorld.Child(first, "Reg").AddComponent<mono.tutor.TutorRegButton>().tutorKey = "bag_use";
        Assert.True(Engine.FramesUntil(() => TutorCenter.TryGet("bag_use", out _)));
        Object.DestroyImmediate(first);
        var again = UiWorld.Child(layer, "Bag");
        var reg = UiWorld.Child(again, "Reg").AddComponent<mono.tutor.TutorRegButton>();
        reg.tutorKey = "bag_use";
        Assert.True(Engine.FramesUntil(() => TutorCenter.TryGet("bag_use", out var found) && found == reg));
        Object.DestroyImmediate(again);
    }

    static GameObject FindArrow()
    {
        var top = CanvasManager.uiGroup.GetLayerByName("Top").transform;
        for (var i = 0; i < top.childCount; i++)
            if (top.GetChild(i).GetComponent<TutorArrow_Dll>()) return top.GetChild(i).gameObject;
        return null;
    }
}
