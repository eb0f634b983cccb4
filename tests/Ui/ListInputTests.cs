/*
 * Exercises Lua-driven list, input, combo and card widgets. Each test builds a view prefab or bare
 * objects with template skins, opens the panel through UiWorld with a Lua onShow script where
 * needed, waits frames for the result, and closes or destroys what it made. Lua reaches the
 * widgets only through the mediator calls SetPaneFactory, SetList, AddListener, GetString and
 * SetString, each naming a child path.
 */
using game.mediator;
using game.mediator.enums;
using mono.ui.elements;
using pure.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("engine")]
public class ListInputTests
{
    [Fact]
    public void Data_pane_draws_one_cell_per_lua_item_in_its_scroll_content()
    {
        UiWorld.Ready();
        var view = UiWorld.Prefab("Assets/Res/UI/Mail.prefab", "MailView", typeof(mono.ui.PPanel));
        var pane = UiWorld.Child(view, "List", typeof(mono.ui.UIDataPane), typeof(GridLayoutAlign));
        var grid = pane.GetComponent<GridLayoutAlign>();
        (grid.size, grid.columnWidth, grid.rowHeight) = (1, 200, 40);
        var scroll = UiWorld.Child(UiWorld.templates, "Scroll", typeof(ScrollView));
        var content = UiWorld.Child(UiWorld.Child(scroll, "Viewport"), "Content");
        (scroll.GetComponent<ScrollView>().viewport, scroll.GetComponent<ScrollView>().content) = ((RectTransform)content.transform.parent, (RectTransform)content.transform);
        // The data pane instantiates this scroll skin and places its cells under the Content
        // object, which is why each title's grandparent must be named Content.
        pane.GetComponent<mono.ui.UIDataPane>().prefab = scroll;
        var cell = UiWorld.Child(UiWorld.templates, "Cell");
        UiWorld.Child(cell, "Title", typeof(PText));
        // The cell skin list is private; one skin with a Title text is enough for every row.
        typeof(game.ui.UIDataPane_Dll).GetField("_skinList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(pane.GetComponent<mono.ui.UIDataPane>(), new[] { cell });

        var med = UiWorld.Open("Mail", MediatorType.Free, "Base",
            "function P:onShow() self.med:SetPaneFactory('List', {draw = function(t, item, data) item:SetString('Title', data.title) end})\n" +
            "  self.med:SetList('List', {{title = 'hello'}, {title = 'reward'}, {title = 'news'}}, false) end");
        // Three Lua items must yield exactly three PText titles, one per cell.
        Assert.True(Engine.FramesUntil(() => med.active && med.FindChild("List").GetComponentsInChildren<PText>().Length == 3));
        var titles = med.FindChild("List").GetComponentsInChildren<PText>();
        Assert.Equal(new[] { "hello", "reward", "news" }, System.Array.ConvertAll(titles, x => x.text));
        Assert.All(titles, x => Assert.Equal("Content", x.transform.parent.parent.name));
        Assert.Equal(new Vector2(0, -40), ((RectTransform)titles[1].transform.parent).anchoredPosition);
        PanelManager.Close("Mail");
        Assert.True(Engine.FramesUntil(() => !med.active));
    }

    [Fact]
    public void Submitted_input_text_reaches_lua_which_shows_it_in_a_text_area()
    {
        UiWorld.Ready();
        var view = UiWorld.Prefab("Assets/Res/UI/Chat.prefab", "ChatView", typeof(mono.ui.PPanel));
        // Each widget gets its skin through its prefab field; the Input skin carries the
        // InputField the test types into.
        var skin = UiWorld.Child(UiWorld.templates, "InputSkin", typeof(InputField));
        UiWorld.Child(skin, "Text", typeof(PText));
        UiWorld.Child(view, "Input", typeof(mono.ui.UITextInput)).GetComponent<mono.ui.UITextInput>().prefab = skin;
        var btn = UiWorld.Child(UiWorld.templates, "BtnSkin", typeof(mono.ui.PButton));
        btn.GetComponent<mono.ui.PButton>().text = UiWorld.Child(btn, "Label", typeof(PText)).GetComponent<PText>();
        UiWorld.Child(view, "Send", typeof(mono.ui.UIButton)).GetComponent<mono.ui.UIButton>().prefab = btn;
        var area = UiWorld.Child(UiWorld.templates, "AreaSkin", typeof(ScrollView));
        UiWorld.Child(area, "Text", typeof(PText));
        // The text area's content is its Text child, so SetString on Log is expected to land in
        // that PText.
        area.GetComponent<ScrollView>().content = (RectTransform)area.transform.Find("Text");
        UiWorld.Child(view, "Log", typeof(mono.ui.UITextArea)).GetComponent<mono.ui.UITextArea>().prefab = area;

        var med = UiWorld.Open("Chat", MediatorType.Free, "Base",
            "function P:onShow() local s = self\n" +
            "  s.med:AddListener('Send', CS.pure.ui.UIEventType.Click, function() s.sent = s.med:GetString('Input'); s.med:SetString('Log', s.sent) end) end");
        InputField field = null;
        Assert.True(Engine.FramesUntil(() => med.active && (field = med.FindChild("Input").GetComponentInChildren<InputField>())));
        field.text = "hello there";
        // Assigning text does not raise onEndEdit, so the end of editing is fired by hand, as a
        // submit would.
        field.onEndEdit.Invoke(field.text);
        med.FindChild("Send").GetComponentInChildren<mono.ui.PButton>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
        // The value Lua stored in sent is read straight after the click, so the click handler must
        // run synchronously; the log text, by contrast, is awaited.
        Assert.Equal("hello there", med.controller.Get<string>("sent"));
        Assert.True(Engine.FramesUntil(() => med.FindChild("Log").GetComponentInChildren<PText>().text == "hello there"));
        PanelManager.Close("Chat");
        Assert.True(Engine.FramesUntil(() => !med.active));
    }

    [Fact]
    public void Combo_list_with_a_height_fade_and_no_auto_size_opens_again_at_full_height()
    {
        UiWorld.Ready();
        var root = new GameObject("ComboRoot", typeof(RectTransform), typeof(Canvas));
        root.SetActive(false);
        var pane = UiWorld.Child(root, "Pane", typeof(ItemPane), typeof(GridLayoutAlign));
        ((RectTransform)pane.transform).sizeDelta = new Vector2(100, 200);
        var button = UiWorld.Child(root, "Button", typeof(PClickable_Dll.Runtime)).GetComponent<PClickable_Dll>();
        var combo = root.AddComponent<mono.ui.ComboList>();
        (combo.pane, combo.button, combo.autoSize) = (pane.GetComponent<ItemPane>(), button, false);
        combo.SetList(new System.Collections.Generic.List<object> { "a", "b" });
        root.SetActive(true);
        var left = new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };
        // The wait uses real time, 0.3 seconds past its start, so it does not depend on time
        // scale; each click is given that long to settle.
        System.Action wait = () => { var t = Time.realtimeSinceStartup; Engine.FramesUntil(() => Time.realtimeSinceStartup > t + 0.3f); };
        button.OnPointerClick(left);
        wait();
        // While the list is open, the combo puts an object named __DROP_LIST_BLOCKER__ under the
        // root; clicking it is the outside click that closes the list.
        root.transform.Find("__DROP_LIST_BLOCKER__").GetComponent<PClickable_Dll>().OnPointerClick(left);
        wait();
        Assert.False(pane.activeSelf);
        button.OnPointerClick(left);
        wait();
        Assert.True(pane.activeSelf);
        Assert.Equal(200, ((RectTransform)pane.transform).sizeDelta.y);
        Object.DestroyImmediate(root);
    }

    [Fact]
    public void Card_layout_without_a_data_pane_takes_a_drag_without_throwing()
    {
        UiWorld.Ready();
        var go = new GameObject("Cards", typeof(RectTransform));
        var card = go.AddComponent<mono.ui.GridLayoutCard>();
        var left = UnityEngine.EventSystems.PointerEventData.InputButton.Left;
        // With no data pane attached, the begin, drag and end callbacks must all return normally,
        // because any exception fails the test.
        card.OnBeginDrag(new UnityEngine.EventSystems.PointerEventData(null) { button = left, position = Vector2.zero, delta = new Vector2(5, 0) });
        card.OnDrag(new UnityEngine.EventSystems.PointerEventData(null) { button = left, position = new Vector2(50, 0) });
        card.OnEndDrag(new UnityEngine.EventSystems.PointerEventData(null) { button = left });
        Object.DestroyImmediate(go);
    }
}
