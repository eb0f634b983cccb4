/*
 * Drives two 3D-in-UI components end to end in the shared engine. A Lua assignment to an icon's
 * path must spawn the model under its canvas's 3D space and route that space's camera texture into
 * the panel image. A drag on a render-texture space whose environment holds no model must not
 * throw. Each test builds its objects inactive, wires their fields, activates them, and destroys
 * its root before finishing.
 */
using pure.lua;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The engine collection makes xUnit run these tests one at a time, since they share global engine
/// and Lua state.
/// </summary>
[Collection("engine")]
public class Icon3DTests
{
    [Fact]
    public void Icon_set_from_lua_loads_its_model_into_the_3d_canvas_space_whose_render_texture_the_image_shows()
    {
        UiWorld.Ready();
        UiWorld.Prefab("Assets/Res/Icon/sword.prefab", "sword", typeof(mono.ui.Icon3DSetting));
        var env = UiWorld.Child(UiWorld.templates, "space3d");
        UiWorld.Child(env, "camera", typeof(Camera));
        var panel = new GameObject("panel", typeof(RectTransform));
        // Components added to an inactive GameObject defer Awake and OnEnable until activation, so
        // the canvas and icon already see the environment, material and image assigned below.
        panel.SetActive(false);
        var canvas = panel.AddComponent<mono.ui.Canvas3D>();
        canvas.enviorment = env;
        canvas.material = new Material((Shader)null);
        canvas.image = UiWorld.Child(panel, "image", typeof(Image)).GetComponent<Image>();
        canvas.image.rectTransform.sizeDelta = new Vector2(200, 100);
        var icon = UiWorld.Child(panel, "icon", typeof(mono.ui.Icon3D)).GetComponent<mono.ui.Icon3D>();
        panel.SetActive(true);
        LuaManager.luaState.Global.Set("icon", icon);
        // The global is cleared in the same chunk, so Lua keeps no named reference to the
        // component after the assignment.
        LuaManager.luaState.DoString("icon.icon = 'Assets/Res/Icon/sword.prefab'\nicon = nil");

        Assert.True(Engine.FramesUntil(() => icon.renderTarget));
        Assert.Same(canvas.space, icon.renderTarget.transform.parent);
        Assert.NotNull(icon.setting);
        Assert.NotNull(canvas.cam.targetTexture);
        Assert.Same(canvas.cam.targetTexture, canvas.image.material.mainTexture);
        Object.DestroyImmediate(panel);
    }

    [Fact]
    public void Dragging_a_space_whose_environment_has_no_model_preview_turns_nothing()
    {
        UiWorld.Ready();
        var env = UiWorld.Child(UiWorld.templates, "space_empty", typeof(mono.ui.SpaceRoot));
        UiWorld.Child(env, "camera", typeof(Camera));
        var go = new GameObject("space", typeof(RectTransform));
        go.SetActive(false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(100, 100);
        var space = go.AddComponent<mono.ui.RTSpace>();
        space.enviorment = env;
        space.material = new Material((Shader)null);
        var rotate = go.AddComponent<mono.ui.UISpaceRotate>();
        go.SetActive(true);
        var ex = Record.Exception(() => ((UnityEngine.EventSystems.IDragHandler)rotate).OnDrag(new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(200, 0) }));
        Object.DestroyImmediate(go);
        Assert.Null(ex);
    }
}
