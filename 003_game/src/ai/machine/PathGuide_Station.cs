/*
 * Map guide toward the entity attached to a station found by id. try_start looks the station up
 * through StationManager until it yields an entity in a valid scene, then caches that entity and
 * its guide range. It is tried from the constructor, from OnEnterScene and from each
 * TryGetPosition call. TryGetPosition returns the entity's live position, unless the guide range
 * reports arrival, which deactivates the guide, or hides the guide.
 */
using game.ai.entity;
using game.manager;
using game.mono.data.npc;
using game.physic;
using game.ui;
using UnityEngine;
using game.lua;

namespace game.ai.machine
{
    public class PathGuide_Station : PathGuide
    {
        readonly int _stationId;
        IModelEntity _target;
        public IModelEntity target => _target;

        private bool _started;

        private MapGuideRange_Dll _guideRange;

        static bool try_getnpc(int stationId, out IModelEntity npc)
        {
            var station = StationManager.GetStation(stationId);
            // A missing station and a station without an entity both give false, so try_start
            // retries on a later call.
            npc = station ? station.entity : null;
            return npc != null;
        }

        bool try_start()
        {
            if (_started) return true;
            if (!isSceneValid) return false;
            if (!try_getnpc(_stationId, out _target)) return false;
            _guideRange = _target.GetComponentInChildren<MapGuideRange_Dll>();
            _started = true;
            return true;
        }

        public PathGuide_Station(long id, int sc, int stationId)
            : base(id, sc)
        {
            _stationId = stationId;
            try_start();
        }

        public override bool TryGetPosition(mono.range.GuideType type, out Vector3 position)
        {
            position = Vector3.zero;
            var follow = SceneCenter.followTarget;
            if (follow == null) return false;
            if (!try_start()) return false;

            var pos = _target.position;
            if (_guideRange && _guideRange.Arrived(follow.position, pos, type))
            {
                active = false;
                return false;
            }

            if (_guideRange && !_guideRange.ShowGuide(follow.position, pos, type))
            {
                position = Vector3.zero;
                return false;
            }

            position = pos;
            return true;
        }

        public override void OnEnterScene() => try_start();
    }
}
