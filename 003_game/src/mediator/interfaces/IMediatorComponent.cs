/*
 * Callbacks a mediator component receives: OnShow and OnHide take a ShowHidePhase, and the rest
 * are lifecycle and visibility hooks.
 */
using game.mediator.enums;

namespace game.mediator.interfaces
{
    public interface IMediatorComponent
    {
        void OnShow(object obj, object position, ShowHidePhase phase);
        void OnHide(object obj, ShowHidePhase phase);
        void OnInit();
        void OnDestroy();
        void OnPause();
        void OnResume();
        void OnVisibleChange(bool val);
    }
}
