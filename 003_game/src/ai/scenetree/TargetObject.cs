/*
 * Serialisable reference to a scene target, resolved at run time against a host entity. mode
 * selects how the object is found, and id is read only by the modes that look an object up by
 * instance id. TryGet does the lookup, and the generic and position variants build on it. Equality
 * and hashing compare mode and id.
 */
using System;
using game.ai.entity;
using game.manager;
using game.mono.data.npc;
using game.physic;
using pure.refactor;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.scenetree
{
    [SerializeStruct]
    public struct TargetObject
    {
        public TargetMode mode;
        public int id;

        public override bool Equals(object obj)
        {
            if (obj is TargetObject other)
            {
                return other == this;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Combines both fields. For a mode whose underlying value is 2 and an id of 5: 794 ^ 5
            // = 799.
            return ((int)mode * 397) ^ id;
        }

        public static bool operator ==(TargetObject lhs, TargetObject rhs)
        {
            return lhs.mode == rhs.mode && lhs.id == rhs.id;
        }

        public static bool operator !=(TargetObject lhs, TargetObject rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Returns false whenever the lookup yields null. Host mode returns the scene's follow
        /// target, not the host argument, while Self returns host itself. An undefined mode throws.
        /// </summary>
        public bool TryGet(IModelEntity host, out object obj)
        {
            obj = null;
            switch (mode)
            {
                case TargetMode.Host:
                    obj = SceneCenter.followTarget;
                    break;
                case TargetMode.AsignObject:
                    obj = GameObjectUtils.InstanceIdToObject<GameObject>(id);
                    break;
                case TargetMode.CurrentTarget:
                    obj = host.targets.Get(TargetType.Current);
                    break;
                case TargetMode.MyFollowTarget:
                    obj = host.targets.Get(TargetType.Follow);
                    break;
                case TargetMode.AsignNpc:
                    NpcInstance_Dll npc = GameObjectUtils.InstanceIdToObject<NpcInstance_Dll>(id);
                    // Uses the NPC's entity only when the component is found; a missing component
                    // gives null.
                    obj = npc ? (object)npc.entity : null;
                    break;
                case TargetMode.Self:
                    obj = host;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return obj != null;
        }

        /// <summary>
        /// Fails with default(T) both when nothing is found and when the found object is not a T.
        /// </summary>
        public bool TryGet<T>(IModelEntity host, out T obj)
        {
            object found;
            if (TryGet(host, out found) && found is T)
            {
                obj = (T)found;
                return true;
            }
            obj = default(T);
            return false;
        }

        /// <summary>
        /// Only GameObjects and IMovable objects have a position. Anything else reports false with
        /// p at zero.
        /// </summary>
        public bool TryGetPosition(IModelEntity host, out Vector3 p)
        {
            p = Vector3.zero;
            object found;
            if (!TryGet(host, out found)) return false;

            if (found is GameObject go)
            {
                p = go.transform.position;
                return true;
            }

            if (found is IMovable m)
            {
                p = m.position;
                return true;
            }

            return false;
        }
    }
}
