/*
 * Registers a clip in the catalog, calls PlaySound from Lua by its address, and checks that the UI
 * audio source plays that very clip.
 */
using game.mediator;
using pure.assetdb;
using pure.lua;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class SoundTests
{
    [Fact]
    public void Lua_PlaySound_plays_the_catalog_clip_of_the_address_on_the_ui_audio_source()
    {
        UiWorld.Ready();
        var clip = new AudioClip();
        var file = "Assets/Res/Sound/ui_click.wav";
        AssetDB.instance.Add(AssetType.Audio, new Asset_Audio { file = file, bundleName = "ui/views.ab" });
        AssetBundle.AddContent(file, clip);
        // Rebuilds the address lookup so that 'ui_click' finds the newly added entry.
        AssetUtils.ResetAddressBook();
        var src = CanvasManager.uiAudioSource;
        LuaManager.luaState.DoString("CS.game.manager.SoundManager.PlaySound('ui_click')");
        Assert.True(Engine.FramesUntil(() => src.isPlaying));
        Assert.Same(clip, src.clip);
    }
}
