/*
 * Places a ground indicator for skill targeting. The root follows the caster position, and one of
 * two indicator pairs marks the target location: the a-prefixed pair while aborting, the plain
 * pair otherwise. Positions are cached so transforms are written only when they change.
 */
using pure.utils.memory;
using game.ai.entity;
using UnityEngine;
using UnityEngine.Serialization;
using pure.utils.mathTools;
using XLua;

namespace game.ui
{
    public abstract class SkillLocater_Dll : MonoBehaviour, ISkillLocateIndicator
    {
        public Transform center;
        public Transform aCenter;
        [FormerlySerializedAs("indexer")] public Transform indicator;
        public Transform aIndicator;
        Vector3 _pos;
        Vector3 _loc;
        Transform _ltr;

        private static void set_active(Transform b, Transform i, bool v)
        {
            if (b) GameObjectUtils.SetActive(b.gameObject, v);
            if (i) GameObjectUtils.SetActive(i.gameObject, v);
        }

        void ISkillLocateIndicator.SetPosition(Vector3 position, Vector3 location, bool aborting)
        {
            // Raised by 0.01 units before caching, so the cache holds the raised value.
            position.y += 0.01f;
            if (_pos != position)
            {
                transform.position = position;
                _pos = position;
            }

            location.y += 0.01f;

            var ltr = aborting ? aIndicator : indicator;

            set_active(aCenter, aIndicator, aborting);
            set_active(center, indicator, !aborting);
            // Also rewrites when the shown indicator switched, because the newly shown one may
            // still sit at an old location.
            if (ltr && (_loc != location || _ltr != ltr))
            {
                ltr.position = location;
                _loc = location;
                _ltr = ltr;
            }
        }

        void ISkillLocateIndicator.Reset()
        {
            // Zeroing both caches makes the next SetPosition rewrite the positions; _ltr is kept.
            _pos = _loc = Vector3.zero;
        }

        GameObject ISkillLocateIndicator.gameObject => gameObject;
    }

    internal class InternalSkillLocalte : SkillLocater_Dll
    {
    }
}
