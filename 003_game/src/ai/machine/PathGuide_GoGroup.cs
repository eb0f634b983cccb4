/*
 * Map guide that points the followed entity toward an NPC group found by its string id. try_start
 * caches the group, its guide range and its location the first time the group can be found in a
 * valid scene. TryGetPosition then reports that cached location. Arrival is judged only by the
 * guide range and deactivates the guide; without a guide range the position is returned whenever
 * the group is found and an entity is followed.
 */
using game.manager;
using game.mono.data.npc;
using game.physic;
using game.ui;
using UnityEngine;

namespace game.ai.machine
{
    public class PathGuide_GoGroup : PathGuide
    {
        public string groupId { get; }

        NpcGroup_Dll _target;
        public NpcGroup_Dll target => _target;

        private MapGuideRange_Dll _guideRange;
        private Vector3 _position;

        bool try_start()
        {
            // Uses the Unity object truth check, so a destroyed group makes the lookup run again.
            if (_target) return true;
            if (!isSceneValid) return false;
            if (NpcGroup_Dll.TryGet(groupId, out _target))
            {
                _guideRange = _target.guideRange;
                _position = _target.location;
                return true;
            }

            return false;
        }

        public PathGuide_GoGroup(long id, int sc, string group)
            : base(id, sc)
        {
            groupId = group;
        }

        public override bool TryGetPosition(mono.range.GuideType type, out Vector3 position)
        {
            position = Vector3.zero;
            var follow = SceneCenter.followTarget;
            if (try_start() && follow != null)
            {
                if (_guideRange && _guideRange.Arrived(follow.position, _position, type))
                {
                    active = false;
                    return false;
                }

                if (_guideRange && !_guideRange.ShowGuide(follow.position, _position, type)) return false;

                position = _position;
                return true;
            }

            return false;
        }

        public override void OnEnterScene() => try_start();
    }
}
