/*
 * XLua's CSharpCallLua lets C# call a Lua table through this one-callback, three-value interface.
 */
using XLua;

namespace game.lua
{
    [CSharpCallLua]
    public interface IEpisode
    {
        void onQuickComplete();
        string prefab { get; }
        float duration { get; }
        bool precast { get; }
    }
}
