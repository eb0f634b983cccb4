/*
 * The base for UI components that expose a tutorial focus target under a key. Start registers the
 * component with TutorCenter, and the sealed override keeps subclasses from skipping that step.
 */
using pure.lua;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.tutor
{
    [DisallowMultipleComponent]
    public abstract class TutorRegister:UIBehaviour
    {
       public string tutorKey;
        public abstract UIBehaviour GetFocus(object arg);
        
        public abstract TutorRegisterType  registerType { get; }
        protected sealed override void Start()
        {
            TutorCenter.Register(tutorKey,this);
        }
    }
}
