/*
 * Works like the locate indicator, but turns the active indicator instead of moving it. The root
 * follows the caster position, and the active indicator is rotated about the vertical axis to
 * point from the caster toward the target location. The a-prefixed pair shows while aborting, the
 * plain pair otherwise.
 */
using game.ai.entity;
using pure.utils.memory;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.Serialization;
using XLua;

namespace game.ui
{
    public abstract class SkillLocaterRotate_Dll : MonoBehaviour, ISkillLocateIndicator
    {
        public Transform center;
        public Transform aCenter;
        [FormerlySerializedAs("indexer")] public Transform indicator;
        public Transform aIndicator;
        Vector3 _pos;
        Vector3 _loc;
        bool _aborting;

        private static void set_active(Transform b, Transform i, bool v)
        {
            if (b) GameObjectUtils.SetActive(b.gameObject, v);
            if (i) GameObjectUtils.SetActive(i.gameObject, v);
        }

        void ISkillLocateIndicator.SetPosition(Vector3 position, Vector3 location, bool aborting)
        {
            position.y += 0.01f;
            bool moved = _pos != position;
            if (moved)
            {
                transform.position = position;
                _pos = position;
            }

            location.y += 0.01f;

            var ltr = aborting ? aIndicator : indicator;
            set_active(aCenter, aIndicator, aborting);
            set_active(center, indicator, !aborting);
            // Recomputes the heading when the target moved, the caster moved or the aborting state
            // flipped, since each can change the angle or which indicator is shown.
            if (ltr && (_loc != location || moved || _aborting != aborting))
            {
                _loc = location;
                _aborting = aborting;
                // Both points carry the same 0.01 lift, so it cancels in the difference; the
                // result is applied as the y Euler angle.
                float ori = VectorMath.CalcOrientation(location - position);
                ltr.transform.eulerAngles = new Vector3(0, ori, 0);
            }
        }

        void ISkillLocateIndicator.Reset()
        {
            // _aborting is not reset, so a later switch is still detected against the last state.
            _pos = _loc = Vector3.zero;
        }

        GameObject ISkillLocateIndicator.gameObject => gameObject;
    }
}
