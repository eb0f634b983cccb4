/*
 * Tracks render state for one model: a base RenderMask, per-bone overrides of mask and visibility,
 * and a main Collection of shader property slots. The per-bone queries combine the base mask with
 * a bone's override, and maskable switches masking off entirely. A Collection records what was
 * last applied. Its Update compares that record with a standard Collection and pushes only the
 * changed slots, shadow mode and occlusion to the given materials and renderers. The
 * single-renderer overloads pass through static one-element buffers to reach the list version.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using pure.database;
using pure.database.kv;
using pure.utils.color;
using pure.utils.material;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace game.ai.entity
{
    public class ShaderCollection
    {
        /// <summary>
        /// 暂时设置为Material
        /// </summary>
        public RenderMask mask;

        public RenderMask GetMask(int bone)
        {
            var mk = mask;
            // Bone overrides are ORed onto the base mask, so they can add bits but never clear
            // them; with maskable off the result is None.
            if (_caches.TryGet(bone, out var pc)) mk |= pc.mask;
            if (!maskable) return RenderMask.None;
            return mk;
        }

        public void SetMask(int bone, RenderMask m)
        {
            // A bone without an entry starts visible and unmasked, so setting the mask keeps
            // visibility at its default; the struct is written back because TryGet yields a copy.
            if (!_caches.TryGet(bone, out var pc))
                pc = new PartCache
                {
                    visible = true,
                    mask = RenderMask.None
                };

            pc.mask = m;
            _caches[bone] = pc;
        }

        [StructLayout(LayoutKind.Auto)]
        private struct PartCache
        {
            public bool visible;
            public RenderMask mask;
        }

        /// <summary>
        /// Per-bone overrides keyed by bone id; a missing bone means visible with no extra mask.
        /// </summary>
        private readonly HashMap<int, PartCache> _caches = new HashMap<int, PartCache>();

        public bool GetVisible(int bone)
        {
            if (!_caches.TryGet(bone, out var pc)) return true;
            return pc.visible;
        }

        public void SetVisible(int bone, bool vis)
        {
            if (!_caches.TryGet(bone, out var pc))
                pc = new PartCache
                {
                    visible = true,
                    mask = RenderMask.None
                };

            pc.visible = vis;
            _caches[bone] = pc;
        }

        /// <summary>
        /// Shared scratch arrays let one renderer or material be passed as a list without
        /// allocating; the renderer slot is cleared in finally after each call.
        /// </summary>
        private static readonly Renderer[] sr_buffer = new Renderer[1];
        private static readonly Material[] sr_material = new Material[1];

        public bool GetMaskVisible(int bone)
        {
            var mk = mask;
            if (_caches.TryGet(bone, out var pc))
            {
                // A hidden bone is invisible whatever the masks; otherwise, with masking on, it
                // shows only while the Masked bit is clear.
                if (!pc.visible) return false;
                mk |= pc.mask;
            }

            if (!maskable) return true;
            return (mk & RenderMask.Masked) == 0;
        }

        public readonly Collection main = new Collection();
        public bool maskable = true;

        [StructLayout(LayoutKind.Auto)]
        public struct Slot
        {
            /// <summary>
            /// Raw storage reused for a bool or a float, as type says.
            /// </summary>
            [NonSerialized] private float _value;

            [NonSerialized] private int _color;

            public ShaderPropertyType type;
            public int frame;

            public override int GetHashCode()
            {
                return ((int) type * 397 ^ _value.GetHashCode()) * 397 ^ frame;
            }

            public static bool operator ==(Slot lhs, Slot rhs)
            {
                // Values within 1e-05 count as equal, so tiny float drift does not make Update
                // re-apply a slot.
                return lhs.type == rhs.type && lhs.frame == rhs.frame && lhs._color == rhs._color && Math.Abs(lhs._value - rhs._value) < 1e-05f;
            }

            public static bool operator !=(Slot lhs, Slot rhs)
            {
                return !(lhs == rhs);
            }

            public override bool Equals(object obj)
            {
                if (obj is Slot s)
                    return s == this;
                return false;
            }

            public Color color
            {
                // The colour is stored as a packed int and unpacked on read.
                get { return ColorUtils.IntToColor(_color); }
                set { _color = ColorUtils.ColorToInt(value); }
            }

            public bool boolValue
            {
                // Stored as 1 or 0; reading truncates, so 1.5 reads true and 0.9 reads false.
                get { return (int) _value == 1; }
                set { _value = value ? 1 : 0; }
            }

            public float floatValue
            {
                get { return _value; }
                set { _value = value; }
            }
        }

        public class Collection
        {
            private readonly HashMap<int, Slot> _map = new HashMap<int, Slot>(10);
            public bool occlusion;

            public Slot this[int key]
            {
                get { return _map[key]; }
                set { _map[key] = value; }
            }

            public ShadowCastingMode shaderCast = ShadowCastingMode.On;

            public void Update(Material mat, Renderer renderer, Collection standard)
            {
                try
                {
                    if (!renderer) return;
                    if (!mat) return;
                    sr_buffer[0] = renderer;
                    sr_material[0] = mat;
                    Update(sr_material, sr_buffer, standard);
                }
                finally
                {
                    sr_buffer[0] = null;
                }
            }

            public void Update(IList<Material> materials, Renderer renderer, Collection standard)
            {
                try
                {
                    if (!renderer) return;
                    sr_buffer[0] = renderer;
                    Update(materials, sr_buffer, standard);
                }
                finally
                {
                    sr_buffer[0] = null;
                }
            }

            public void Update(IList<Material> materials, IList<Renderer> renderers, Collection standard)
            {
                if (materials == null || materials.Count == 0) return;
                if (renderers == null || renderers.Count == 0) return;
                // Walks the standard's entries by position; each key whose slot differs is first
                // copied into this map, then applied to the materials or renderers.
                var standards = standard._map;
                for (var i = 0; i < standards.Count; i++)
                {
                    standards.Get(i, out var key, out var standardSlot);

                    if (_map[key] != standardSlot)
                    {
                        _map[key] = standardSlot;
                        // The render queue key also sets the queue on the materials from the
                        // slot's float value, on top of the per-type handling below.
                        if (key == ShaderProperty.RenderQueue)
                            materials.SetRenderQueue((int) standardSlot.floatValue);
                        // Colors and floats go to the renderers and bools toggle a keyword on the
                        // materials; any other type throws.
                        switch (standardSlot.type)
                        {
                            case ShaderPropertyType.Color:
                                renderers.SetColor(key, standardSlot.color);
                                break;
                            case ShaderPropertyType.Float:
                                renderers.SetFloat(key, standardSlot.floatValue);
                                break;
                            case ShaderPropertyType.Bool:
                                materials.EnableKey(key, standardSlot.boolValue);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }

                // Shadow casting and occlusion are synced only when they differ from the standard.
                if (shaderCast != standard.shaderCast)
                {
                    shaderCast = standard.shaderCast;
                    renderers.SetShadowCast(shaderCast);
                }

                if (occlusion != standard.occlusion)
                {
                    occlusion = standard.occlusion;
                    MaterialUtils.SetOcclusion(materials, occlusion);
                }
            }

            public Color GetColor(int property)
            {
                // Properties never set read as white.
                if (!_map.TryGet(property, out var slot)) return Color.white;
                return slot.color;
            }

            public void Reset()
            {
                // Back to the initial state: no slots, occlusion off, shadow casting on.
                _map.Clear();
                occlusion = false;
                shaderCast = ShadowCastingMode.On;
            }
        }
    }
}
