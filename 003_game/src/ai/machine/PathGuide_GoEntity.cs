/*
 * Map guide that points the followed entity toward an NPC looked up by id. try_start resolves the
 * NPC and its optional guide range once the scene is valid. It is retried from the constructor,
 * from OnEnterScene and from each TryGetPosition call until it succeeds. TryGetPosition returns
 * the NPC's live position, or deactivates the guide on arrival: arrival is judged by the guide
 * range when one exists, otherwise by coming within 3 units.
 */
using game.ai.entity;
using game.manager;
using game.mono.range;
using game.physic;
using game.ui;
using UnityEngine;

namespace game.ai.machine
{
    public class PathGuide_GoEntity : PathGuide
    {
        public int npcId { get; }

        IModelEntity _target;
        public IModelEntity target => _target;

        private bool _started;

        private MapGuideRange_Dll _guideRange;

        bool try_start()
        {
            // Once started, the target is cached and never looked up again, even when OnEnterScene
            // runs after a scene change.
            if (_started) return true;
            if (!isSceneValid) return false;
            if (!EntityManager.TryGetNpcLocation(npcId, out _, out _target)) return false;
            _guideRange = _target.GetComponentInChildren<MapGuideRange_Dll>();
            _started = true;
            return true;
        }

        public PathGuide_GoEntity(long id, int sc, int npc)
            : base(id, sc)
        {
            npcId = npc;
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

            if (_guideRange && !_guideRange.ShowGuide(follow.position, pos, type)) return false;

            if (!_guideRange)
            {
                if ((follow.position - pos).magnitude < 3)
                {
                    active = false;
                    return false;
                }
            }

            position = pos;
            return true;
        }

        public override void OnEnterScene() => try_start();
    }
}
