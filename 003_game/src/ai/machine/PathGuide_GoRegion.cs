/*
 * Map guide that points the followed entity toward the centre of a region found by id. try_start
 * caches the region, its guide range and its centre once the scene is valid and the region exists.
 * TryGetPosition returns that cached centre. The guide deactivates on arrival, judged by the guide
 * range when one exists, otherwise by coming within 3 units of the centre.
 */
using game.manager;
using game.mono.mono;
using game.physic;
using game.ui;
using UnityEngine;

namespace game.ai.machine
{
    public class PathGuide_GoRegion : PathGuide
    {
        public long regionId { get; }

        Region_Dll _target;
        public Region_Dll target => _target;

        private MapGuideRange_Dll _guideRange;
        private Vector3 _position;

        bool try_start()
        {
            if (_target) return true;
            if (!isSceneValid) return false;

            if (Region_Dll.TryGetRegionOut(regionId, out _target))
            {
                _guideRange = _target.guideRange;
                // The centre is read only once, so later movement of the region object does not
                // move the guide.
                _position = _target.GetCenter();
                return true;
            }

            return false;
        }

        public PathGuide_GoRegion(long id, int sc, long region)
            : base(id, sc)
        {
            regionId = region;
        }

        public override bool TryGetPosition(mono.range.GuideType type, out Vector3 position)
        {
            var follow = SceneCenter.followTarget;
            position = Vector3.zero;
            if (try_start() && follow != null)
            {
                if (_guideRange && _guideRange.Arrived(follow.position, _position, type))
                {
                    active = false;
                    return false;
                }

                if (_guideRange && !_guideRange.ShowGuide(follow.position, _position, type)) return false;

                if (!_guideRange)
                {
                    // For example, at 2.5 units from the centre the guide turns inactive and
                    // returns false.
                    if ((follow.position - _position).magnitude < 3)
                    {
                        active = false;
                        return false;
                    }
                }

                position = _position;
                return true;
            }

            return false;
        }

        public override void OnEnterScene() => try_start();
    }
}
