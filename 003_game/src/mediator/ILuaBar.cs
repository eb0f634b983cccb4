using game.ui;
using pure.assetdb;
using XLua;

namespace game.mediator
{
    /// <summary>
    /// Lua table driving the look of a loading bar; every call gets the bar itself.
    /// </summary>
    [CSharpCallLua]
    public interface ILuaBar
    {
        void setPhase(UIRendererBase bar, int phase);
        void onInit(UIRendererBase bar);
        void onUpdate(UIRendererBase bar, float loaded, float total, float speed);
        void onErrorCode(UIRendererBase bar, int errCode);
        void onError(UIRendererBase bar, string errCode);
        void onDestroy(UIRendererBase bar);
        void setVersion(UIRendererBase bar, VersionData v);
        void Dispose();
    }
}
