/*
 * Map guide that leads the followed entity to the teleport that Teleport_Dll reports as nearest
 * for destiny. try_start searches from the followed entity the first time it can, then caches the
 * teleport's position and guide range. OnEnterScene does nothing, so the search happens lazily
 * inside TryGetPosition. Arrival deactivates the guide; it is judged by the guide range, or by
 * coming within 3 units when there is none.
 */
using game.ai.entity;
using game.manager;
using game.mono.mono;
using game.physic;
using game.ui;
using UnityEngine;

namespace game.ai.machine
{
    public class PathGuide_GoScene : PathGuide
    {
        public int destiny { get; }
        Teleport_Dll _tele;
        private MapGuideRange_Dll _guideRange;
        private Vector3 _position;

        public PathGuide_GoScene(long id, int sc, int dst)
            : base(id, sc)
        {
            destiny = dst;
        }

        bool try_start()
        {
            if (_tele) return true;
            if (!isSceneValid) return false;
            // The search needs a model entity as the follow target; without one nothing is cached,
            // and the next call tries again.
            if (SceneCenter.followTarget is not IModelEntity model) return false;
            if (!Teleport_Dll.TryFindNearestTeleport(model, destiny, out _tele)) return false;
            _position = _tele.transform.position;
            _guideRange = _tele.GetComponentInChildren<MapGuideRange_Dll>();
            return true;
        }

        public override bool TryGetPosition(mono.range.GuideType type, out Vector3 position)
        {
            position = Vector3.zero;
            if (!try_start()) return false;
            var follow = SceneCenter.followTarget;
            if (follow == null) return false;
            if (_guideRange && _guideRange.Arrived(follow.position, _position, type))
            {
                active = false;
                return false;
            }

            if (_guideRange && !_guideRange.ShowGuide(follow.position, _position, type)) return false;

            if (!_guideRange)
            {
                if ((follow.position - _position).magnitude < 3)
                {
                    active = false;
                    return false;
                }
            }

            position = _position;
            return true;
        }

        public override void OnEnterScene()
        {
            
        }
    }
}
