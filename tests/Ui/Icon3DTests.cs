using pure.lua;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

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
        panel.SetActive(false);
        var canvas = panel.AddComponent<mono.ui.Canvas3D>();
        canvas.enviorment = env;
        canvas.material = new Material((Shader)null);
        canvas.image = UiWorld.Child(panel, "image", typeof(Image)).GetComponent<Image>();
        canvas.image.rectTransform.sizeDelta = new Vector2(200, 100);
        var icon = UiWorld.Child(panel, "icon", typeof(mono.ui.Icon3D)).GetComponent<mono.ui.Icon3D>();
        panel.SetActive(true);
        LuaManager.luaState.Global.Set("icon", icon);
        LuaManager.luaState.DoString("icon.icon = 'Assets/Res/Icon/sword.prefab'\nicon = nil");

        Assert.True(Engine.FramesUntil(() => icon.renderTarget));
        Assert.Same(canvas.space, icon.renderTarget.transform.parent);
        Assert.NotNull(icon.setting);
        Assert.NotNull(canvas.cam.targetTexture);
        Assert.Same(canvas.cam.targetTexture, canvas.image.material.mainTexture);
        Object.DestroyImmediate(panel);
    }
}
