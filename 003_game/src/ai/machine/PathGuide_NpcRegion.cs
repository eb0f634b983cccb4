/*
 * Map guide toward an NPC region found by id, using the region's live transform position rather
 * than a cached one. try_start runs from the constructor, from OnEnterScene and from
 * TryGetPosition until the region is found, then caches the region and its guide range. Arrival is
 * judged only by the guide range; with none, the guide stays active and keeps returning the
 * position.
 */
using game.manager;
using game.mono.data.npc;
using game.physic;
using game.ui;
using UnityEngine;

namespace game.ai.machine
{
    public class PathGuide_NpcRegion : PathGuide
    {
        readonly long _regionId;

        NpcRegion_Dll _target;

        bool _started;

        private MapGuideRange_Dll _guideRange;

        bool try_start()
        {
            if (_started) return true;
            if (!isSceneValid) return false;
            if (!NpcRegion_Dll.TryGetRegionOut(_regionId, out _target)) return false;
            _guideRange = _target.GetComponentInChildren<MapGuideRange_Dll>();
            _started = true;
            return true;
        }

        public PathGuide_NpcRegion(long id, int sc, long rid)
            : base(id, sc)
        {
            _regionId = rid;
            try_start();
        }

        public override bool TryGetPosition(mono.range.GuideType type, out Vector3 position)
        {
            position = Vector3.zero;
            var follow = SceneCenter.followTarget;
            if (follow == null) return false;
            if (!try_start()) return false;

            // Read on every call, so the guide follows a region object that moves.
            var pos = _target.transform.position;
            if (_guideRange && _guideRange.Arrived(follow.position, pos, type))
            {
                active = false;
                return false;
            }

            if (_guideRange && !_guideRange.ShowGuide(follow.position, pos, type)) return false;
            position = pos;
            return true;
        }

        public override void OnEnterScene() => try_start();
    }
}
