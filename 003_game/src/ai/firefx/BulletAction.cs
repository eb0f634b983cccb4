/*
 * Base class for bullet behaviour nodes, with helpers that turn a direction into the bullet's
 * orientation according to its orient mode.
 */
using game.ai.entity;
using pure.behavior;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.firefx
{
    public abstract class BulletAction : BehaviorActionOverride<FireFxInput, FireFxOutput, BulletInput, BulletOutput>
    {
        protected static void UpdateRotate(Vector3 dir, IBullet bullet)
        {
            UpdateRotate(dir, bullet, Vector3.zero);
        }
        /// <summary>
        /// In 2D mode the yaw from VectorMath.CalcOrientation plus euler.y becomes the orientation.
        /// In 3D mode a look rotation toward dir, followed by euler applied in its local frame,
        /// becomes the rotation. A zero dir in 3D mode, or mode None, leaves the bullet unchanged;
        /// any other mode value throws.
        /// </summary>
        protected static void UpdateRotate(Vector3 dir, IBullet bullet, Vector3 euler)
        {
            switch (bullet.orientMode)
            {
                case OrientMode.Orient2D:
                    bullet.orientation = VectorMath.CalcOrientation(dir) + euler.y;
                    break;
                case OrientMode.Orient3D when dir != Vector3.zero:
                    var rot = Quaternion.identity;
                    rot.SetLookRotation(dir);
                    if (euler != Vector3.zero)
                    {
                        rot *= Quaternion.Euler(euler);
                    }
                    bullet.rotate = rot;
                    break;
                case OrientMode.Orient3D:
                case OrientMode.None:
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Turns vec around the world up axis by degree; e.g. (0,0,1) turned by 90 becomes (1,0,0).
        /// </summary>
        protected static void Rotate(ref Vector3 vec, float degree)
        {
            vec = Quaternion.Euler(new Vector3(0, degree, 0)) * vec;
        }

    }
}
