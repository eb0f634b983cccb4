/*
 * Rotation contract for entities: a settable quaternion and orientation angle, a read-only local
 * orientation, and LookAt overloads for a point or a movable target.
 */
using game.physic;
using pure.lua;
using UnityEngine;
using XLua;

namespace game
{
    namespace ai
    {
        namespace entity
        {
            #region rotatable
            public interface IRotatable
            {
                //方向
                Quaternion rotate { get; set; }

                //朝向
                float orientation { get; set; }

                float localOrient { get; }

                void LookAt(Vector3 position);

                void LookAt(IMovable target);
            }
            #endregion
        }
    }
}
