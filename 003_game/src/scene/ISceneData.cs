/*
 * Scene description read from Lua through XLua's CSharpCallLua binding; only id is writable.
 */
using XLua;

namespace game.scene
{
    [CSharpCallLua]
    public interface ISceneData
    {
        long id { get; set; }
        int placeId { get; }
        int sceneType { get; }
        string file { get; }
        string extraFile { get; }
        string machine { get; }
    }
}
