/*
 * A tutor register that always focuses its single serialized target, whatever argument is passed;
 * the target attribute lists UIBehaviour, IUIClickable and IUIPressable.
 */
using pure.refactor;
using pure.ui;
using UnityEngine.EventSystems;

namespace game.tutor
{
    public abstract class TutorRegButton_Dll : TutorRegister
    {
        [TypeLimite(typeof(UIBehaviour),typeof(IUIClickable),typeof(IUIPressable))]
        public UIBehaviour target;
        public override UIBehaviour GetFocus(object arrow)
        {
            return target;
        }

        public override TutorRegisterType registerType => TutorRegisterType.Button;
    }
}
