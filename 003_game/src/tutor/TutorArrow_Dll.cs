using game.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace game.tutor
{
    /// <summary>
    /// A component on an arrow prefab that lists trigger graphics per arrow shape plus a default
    /// trigger. It also holds the settings the arrow driver reads: whether to pause the game
    /// ticker, and a text label.
    /// </summary>
    public abstract class TutorArrow_Dll : UIBehaviour
    {
        [System.Serializable]
        public struct TriggerUnit
        {
            public TutorArrowShape shaper;
            public Graphic trigger;
        }

        public bool forcePause;
        public TextBase text;
        public Graphic trigger;
        public TriggerUnit[] shapes = new TriggerUnit[0];

        internal Graphic GetTrigger(TutorArrowShape t)
        {
            // The first unit whose shape matches and whose graphic is assigned wins; otherwise the
            // default trigger is returned, which may itself be unassigned.
            if (shapes != null)
            {
                foreach (TriggerUnit p in shapes) {
                    if (p.shaper == t 
                        && p.trigger) {
                        return p.trigger;
                    }
                }
            }
            return trigger;  
        }

        internal void HideIfNot(Graphic n)
        {
            // Activates only the graphic equal to n and deactivates every other assigned graphic,
            // the default one included.
            foreach (var unit in shapes)
            {
                if (unit.trigger)
                    GameObjectUtils.SetActive(unit.trigger.gameObject, unit.trigger==n);
            }
            if (trigger)
                GameObjectUtils.SetActive(trigger.gameObject, trigger==n);
        }
    }
}
