/*
 * A tutor register for a tab navigator: the argument is converted to an integer tab index, and the
 * matching tab UI is returned.
 */
using game.ui;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.tutor
{
    [RequireComponent(typeof(UITabNavigagor_Dll))]
    public abstract class TutorRegTab_Dll : TutorRegister
    {
        public UITabNavigagor_Dll target;
        public override UIBehaviour GetFocus(object arg)
        {
            var n = 0;
            try
            {
                // A null argument converts to 0, and a failed conversion logs and also falls back
                // to 0, e.g. "abc" focuses the first tab.
                n = System.Convert.ToInt32(arg);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"transform {arg}, {arg.GetType()} \r\n{e}");
            }

            if (!target) {
                return null;
            }
            return target.GetUI(n);
        }

        public override TutorRegisterType registerType => TutorRegisterType.Tab;
    }
}
