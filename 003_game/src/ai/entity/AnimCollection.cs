/*
 * Mirrors animator parameter values. A Collection stores Slot values keyed by parameter hash, plus
 * a frame stamp and a playback speed. Update takes another Collection as the source, copies each
 * slot that differs into its own map and sends only those changes to a Unity Animator or to
 * IAnimatorController instances; one overload instead records them as Action_Animation entries.
 * Every Update returns early while its frame equals the source's frame, so whoever edits the
 * source must also change its frame. AnimCollection owns a main Collection and a map of named
 * Collections, and its Copy only touches main.
 */
using System;
using System.Collections.Generic;
using game.ai.client;
using pure.database.kv;
using pure.utils.animation;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.entity
{
    public class AnimCollection
    {
        /// <summary>
        /// One parameter value together with its parameter type and frame; == and both Equals treat
        /// two values within 0.00001 of each other as equal.
        /// </summary>
        public struct Slot
        {
            public AnimatorControllerParameterType type;
            public float value;
            public int frame;

            public override int GetHashCode()
            {
                return ((int)type * 397 ^ value.GetHashCode()) * 397 ^ frame;
            }


            public bool Equals(Slot other)
            {
                return type == other.type && frame == other.frame && Math.Abs(value - other.value) < 0.00001f;
            }

            public override bool Equals(object obj)
            {
                if (obj is Slot)
                {
                    var o = (Slot)obj;
                    // A boxed Slot is compared through operator ==, so it uses the same tolerance.
                    return o == this;
                }

                return false;
            }

            public Slot(AnimatorControllerParameterType t = AnimatorControllerParameterType.Int, float v = 0, int f = 0)
            {
                type = t;
                value = v;
                frame = f;
            }

            public static bool operator ==(Slot lhs, Slot rhs)
            {
                return lhs.type == rhs.type && lhs.frame == rhs.frame &&
                    Math.Abs(lhs.value - rhs.value) < 0.00001f;
            }

            public static bool operator !=(Slot lhs, Slot rhs)
            {
                return !(lhs == rhs);
            }

        }

        public class Collection
        {
            public float speed = 1;
            public int frame;

            /// <summary>
            /// Hashes the name with Animator.StringToHash, so it reads and writes the same entry as
            /// the int indexer given that hash.
            /// </summary>
            public Slot this[string key]
            {
                get { return _map[Animator.StringToHash(key)]; }
                set { _map[Animator.StringToHash(key)] = value; }
            }

            public Slot this[int key]
            {
                get { return _map[key]; }
                set { _map[key] = value; }
            }

            public int Count
            {
                get { return _map.Count; }
            }

            /// <summary>
            /// Reads the entry at position at, which lets callers walk every entry with an index
            /// from 0 to Count - 1.
            /// </summary>
            public void Get(int at, out int k, out Slot val)
            {
                _map.Get(at, out k, out val);
            }

            /// <summary>
            /// Brings this collection and the animator in line with standard. It sends only the
            /// slots whose value differs from what this collection last held, then the speed if
            /// that changed.
            /// </summary>
            public void Update(Animator a, Collection standard)
            {
                if (!a || !a.isActiveAndEnabled)
                {
                    return;
                }

                if (standard == null)
                {
                    return;
                }

                // Storing the source frame below makes any later call with the same source frame
                // do nothing; Reset and Clear set frame to -1 so the next call does a full pass.
                if (frame == standard.frame)
                {
                    return;
                }

                frame = standard.frame;
                var hash = standard._map;
                for (var i = 0; i < hash.Count; i++)
                {
                    int key;
                    Slot val;
                    hash.Get(i, out key, out val);
                    // Uses the Slot tolerance, so a change of 0.00001 or less is neither stored
                    // nor sent.
                    if (_map[key] != val)
                    {
                        _map[key] = val;
                        a.SetParameter(key, val.type, val.value);
                    }
                }

                // The speed is written to the animator only when it differs from the last pushed
                // speed by more than 0.00001.
                if (Math.Abs(standard.speed - speed) > 0.00001f)
                {
                    speed = standard.speed;
                    a.speed = speed;
                }
            }

            /// <summary>
            /// One-element buffer shared by all Collections, so a single controller can go through
            /// the list overload without building a new list each time.
            /// </summary>
            static readonly IAnimatorController[] h_help = new IAnimatorController[1];

            public void Update(IAnimatorController a, Collection standard)
            {
                if (a == null || !a.active)
                {
                    return;
                }

                if (standard == null)
                {
                    return;
                }

                h_help[0] = a;
                Update(h_help, standard);
                // Clears the slot so the static buffer does not keep the controller alive.
                h_help[0] = null;
            }

            /// <summary>
            /// The local map is updated once per changed slot, and the value is then sent to every
            /// controller in the list, so all of them are treated as holding the same state.
            /// </summary>
            public void Update(IList<IAnimatorController> list, Collection standard)
            {
                if (standard == null)
                {
                    return;
                }

                if (frame == standard.frame)
                {
                    return;
                }

                frame = standard.frame;
                var hash = standard._map;
                for (var i = 0; i < hash.Count; i++)
                {
                    int key;
                    Slot val;
                    hash.Get(i, out key, out val);
                    if (_map[key] != val)
                    {
                        _map[key] = val;
                        foreach (var animator in list)
                        {
                            animator.SetValue(key, val.type, val.value);
                        }
                    }
                }

                if (Math.Abs(standard.speed - speed) > 0.00001f)
                {
                    speed = standard.speed;
                    foreach (var animator in list)
                    {
                        animator.speed = speed;
                    }
                }
            }

            /// <summary>
            /// Records changed slots in list rather than applying them, using a coarser tolerance
            /// of 0.1, and ignores speed. For example, an old value of 0.5 and a new value of 0.55
            /// differ by 0.05, so no entry is added and the map keeps 0.5.
            /// </summary>
            public void Update(Collection standard, List<Action_Animation> list)
            {
                if (standard == null)
                {
                    return;
                }

                if (frame == standard.frame)
                {
                    return;
                }

                frame = standard.frame;
                var hash = standard._map;
                for (var i = 0; i < hash.Count; i++)
                {
                    int key;
                    Slot val;
                    hash.Get(i, out key, out val);
                    var old = _map[key];
                    // A change of parameter type always counts as a change, whatever the values
                    // are.
                    if (old.type != val.type || !(Mathf.Abs(old.value - val.value) < 0.1f))
                    {
                        _map[key] = val;

                        var act = new Action_Animation
                        {
                            name = key,
                            type = (int)val.type,
                            value = val.value
                        };

                        list.Add(act);
                    }
                }
            }

            /// <summary>
            /// Slot values keyed by parameter name hash, with an initial capacity of 16.
            /// </summary>
            readonly HashMap<int, Slot> _map = new HashMap<int, Slot>(16);

            /// <summary>
            /// Replaces the map contents and also takes the source's frame and speed, so a later
            /// Update against that same source at that frame does nothing.
            /// </summary>
            public void Copy(Collection rhs)
            {
                if (rhs == null)
                {
                    return;
                }
                _map.Copy(rhs._map);
                frame = rhs.frame;
                speed = rhs.speed;
            }

            public void RemoveByType(AnimatorControllerParameterType type)
            {
                _map.RemoveAll(o => o.type == type);
            }

            public void RemoveByName(int name)
            {
                _map.Remove(name);
            }

            /// <summary>
            /// Drops every non-Trigger slot and keeps Trigger slots. The keys are gathered into a
            /// pooled list first so that the map is not changed while it is being walked by index.
            /// </summary>
            public void Reset()
            {
                using (var holder = new RecycleListVO<int>())
                {
                    var r = holder.list;
                    for (int i = 0; i < _map.Count; i++)
                    {
                        int k;
                        Slot v;
                        _map.Get(i, out k, out v);
                        if (v.type != AnimatorControllerParameterType.Trigger)
                        {
                            r.Add(k);
                        }
                    }

                    foreach (var k in holder.list)
                    {
                        _map.Remove(k);
                    }
                }
                speed = 1;
                frame = -1;
            }

            /// <summary>
            /// Removes every slot, including Trigger ones, and forces a full pass on the next
            /// Update.
            /// </summary>
            public void Clear()
            {
                _map.Clear();
                speed = 1;
                frame = -1;
            }
        }

        public readonly Collection main = new Collection();

        /// <summary>
        /// Named sub-collections stored in _bones.
        /// </summary>
        public Collection this[string key]
        {
            get { return _bones[key]; }
            set { _bones[key] = value; }
        }

        private readonly HashMap<string, Collection> _bones = new HashMap<string, Collection>();

        /// <summary>
        /// Ignores null and self, and copies only main; the named collections in _bones are left
        /// unchanged.
        /// </summary>
        public void Copy(AnimCollection rhs)
        {
            if (rhs == null || rhs == this)
            {
                return;
            }

            main.Copy(rhs.main);
        }
    }
}
