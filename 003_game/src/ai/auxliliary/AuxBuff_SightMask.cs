/*
 * Narrows vision for a timed buff in two ways. Through ISightModifer it caps the entity's sight at
 * the midpoint of the fog range; for example, range (10, 30) gives 20, so a sight of 50 becomes 20
 * and a sight of 15 stays 15. For the host entity only, it also puts a fog mask on the main
 * camera. That camera holds a single fog_group, which keeps one reference-counted sight_mask per
 * range. The group keeps at most one mask showing and turns the camera's base fog back on when the
 * last mask goes.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using game.manager;
using game.mono.mono;
using UnityEngine;

namespace game.ai.auxliliary {
    public class AuxBuff_SightMask : TimeoutAuxiliary, IAuxBuff, ISightModifer {
        private fog_group _group;
        private readonly Vector2 _range;
        private readonly float _sight;

        /// <summary>
        /// Shared by every sight-mask buff on the same camera. Masks are keyed by the range's hash
        /// code, so buffs with equal ranges share one component and one usage count.
        /// </summary>
        class fog_group : MonoBehaviour {
            Dictionary<int, sight_mask> _fogs = new Dictionary<int, sight_mask>();
            FogSetting_Dll _base;

            internal void Init() {
                _base = GetComponent<FogSetting_Dll>();
            }

            internal void Add(Vector2 range) {
                int hash = range.GetHashCode();
                // A range already in use gains one usage and becomes the only active mask, hiding
                // any newer range that was showing.
                if (_fogs.TryGetValue(hash, out sight_mask fog)) {
                    ++fog.usage;
                    foreach (var p in _fogs) {
                        p.Value.activate = false;
                    }

                    fog.activate = true;
                } else {
                    // A new mask copies the base fog colour when a base fog exists, uses the range
                    // x as fog min and y as fog max, and turns off the base fog and every existing
                    // mask.
                    fog = gameObject.AddComponent<sight_mask>();
                    fog.fogMin = range.x;
                    fog.fogMax = range.y;
                    if (_base)
                        fog.fogColor = _base.fogColor;
                    fog.method = FogSetting_Dll.Method.YAxis;
                    ++fog.usage;
                    if (_base) {
                        _base.activate = false;
                    }

                    foreach (var p in _fogs) {
                        p.Value.activate = false;
                    }

                    _fogs.Add(hash, fog);
                }
            }

            internal void Remove(Vector2 range) {
                int hash = range.GetHashCode();
                if (!_fogs.TryGetValue(hash, out sight_mask fog))
                    return;
                --fog.usage;
                if (fog.usage > 0)
                    return;
                // When the last use of a range goes and its mask was showing, the first remaining
                // mask in dictionary order is reactivated. If none remain, the base fog is restored.
                _fogs.Remove(hash);
                bool wasActive = fog.activate;
                // Removed at once rather than at the end of the frame, so the component is gone
                // before another mask is reactivated.
                DestroyImmediate(fog);
                if (_fogs.Count > 0) {
                    if (wasActive)
                    foreach (var pr in _fogs) {
                        pr.Value.activate = true;
                        break;
                    }
                }
                else if (_base) {
                    _base.activate = true;
                }
            }
        }

        class sight_mask : FogSetting_Dll {
            internal int usage;
        }

        public AuxBuff_SightMask(long buffId, Vector2 range, double due) : base(due) {
            this.buffId = buffId;
            _sight = (range.x + range.y) * 0.5f;
            this._range = range;
        }

        void add_mask() {
            // Only the host entity adds a mask. For other entities _group stays null, and OnExit
            // removes nothing.
            if (!entity.isHost)
                return;

            Camera cam = SceneCenter.mainCamera;
            if (!cam)
                return;

            // The group is reused if the camera already has one, so usage counts add up across
            // buffs.
            _group = cam.GetComponent<fog_group>();
            if (!_group) {
                _group = cam.gameObject.AddComponent<fog_group>();
                _group.Init();
            }

            _group.Add(_range);
        }


        protected override void OnEnter() {
            add_mask();
        }

        protected override void OnExit() {
            if (_group) {
                _group.Remove(_range);
            }

            _group = null;
        }

        void ISightModifer.Modify(IModelEntity self, ref float sight) {
            sight = Math.Min(_sight, sight);
        }

        public long buffId { get; }
    }
}
