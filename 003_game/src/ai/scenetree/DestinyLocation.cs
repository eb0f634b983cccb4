/*
 * Resolves a TargetObject into a world position for scene steps, optionally moved a given distance
 * from the target toward the host. The struct stores the target, distance and axis flag once.
 * FindPosition passes them to the static resolver, which also returns the resolved object, a
 * GameObject or an IMovable, through dst.
 */
using game.ai.entity;
using game.physic;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.scenetree
{
    public struct DestinyLocation
    {
        private TargetObject _target;
        private readonly float _distance;
        private readonly bool _axisX;

        /// <summary>
        /// There are two paths. An assigned instance id is looked up directly and must exist. Any
        /// other mode is resolved as an IMovable relative to the host. A false result means no
        /// position was found.
        /// </summary>
        private static bool find_position(SceneInput input, TargetObject target, float distance, bool useAxis, out Vector3
            position, out object dst)
        {
            var host = input.host;
            if (target.mode == TargetMode.AsignObject)
            {
                var obj = GameObjectUtils.InstanceIdToObject<GameObject>(target.id);
                if (!obj)
                {
                    throw new UnityException(string.Format("{0} lookat no target asign at {1}", host.name, target.id));
                }

                position = obj.transform.position;

                if (useAxis)
                {
                    // The offset is along x only, toward the host's side: with the host at x=5,
                    // the target at x=2 and a distance of 1, side is 1 and x becomes 3.
                    var side = host.position.x > position.x ? 1 : -1;
                    position.x += distance * side;
                }
                else
                {
                    position = (host.position - position).normalized * distance + position;
                }

                dst = obj;
                return true;
            }


            IMovable target_obj;
            if (!target.TryGet<IMovable>(host, out target_obj))
            {
                dst = null;
                position = Vector3.zero;
                return false;
            }

            dst = target_obj;

            if (target_obj == null)
            {
                position = Vector3.zero;
                return false;
            }

            position = target_obj.position;

            // Distances near zero skip the offset, so the position stays exactly on the target.
            // Unlike the assigned-object path, this path also snaps the result onto the target's
            // nav surface when it has one.
            if (Mathf.Abs(distance) > 1e-05f)
            {
                if (useAxis)
                {
                    var side = host.position.x > position.x ? 1 : -1;
                    position.x += distance * side;
                }
                else
                {
                    position = position + (host.position - position).normalized * distance;
                }
            }

            if (target_obj.navScene != null)
            {
                position = target_obj.navScene.GetSurface(position);
            }

            return true;
        }

        public DestinyLocation(TargetObject target, float distance = 0f, bool axisX = false)
        {
            _target = target;
            _distance = distance;
            _axisX = axisX;
        }

        public bool FindPosition(SceneInput input, out Vector3 position,
            out object dst)
        {
            return find_position(input, _target, _distance, _axisX, out position, out dst);
        }
    }
}
