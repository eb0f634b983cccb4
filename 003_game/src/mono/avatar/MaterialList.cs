/*
 * Builds and caches texture atlases so that several materials can be drawn with one. Each
 * supported texture of every input material is blitted into one render texture per property, and a
 * new material made from the first input points at those textures. Get keys the cache by the
 * ordered material instance IDs, so the same sequence reuses one atlas. GetTextureOffset gives
 * each source material's rectangle in UV space for remapping mesh UVs. Use and Release count users
 * and free the atlas at zero, and the entity manager's clear callback frees every cached atlas at
 * once.
 */
using System;
using System.Collections.Generic;
using game.manager;
using JetBrains.Annotations;
using pure.utils.atlaspack;
using pure.utils.material;
using pure.utils.memory;
using pure.utils.texture;
using UnityEngine;

namespace game.mono.avatar
{
    //合批材质，
    //1，生成合批的材质，  
    internal class MaterialList
    {
        private static readonly Dictionary<int,MaterialList> s_cache = new Dictionary<int, MaterialList>();

        /// <summary>
        /// Removing before adding keeps the handler registered only once.
        /// </summary>
        static MaterialList()
        {
            EntityManager.ClearCallback -= clear;
            EntityManager.ClearCallback += clear;
        }

        /// <summary>
        /// Frees the textures and material of every cached atlas whatever its reference count, then
        /// empties the cache.
        /// </summary>
        private static void clear()
        {
            foreach (var pair in s_cache)
            {
                pair.Value.dispose_texture();
            }

            s_cache.Clear();
        }

        /// <summary>
        /// The key depends on order: IDs 10 then 20 give 10*31+20 = 330, while 20 then 10 give
        /// 20*31+10 = 630.
        /// </summary>
        private static int calc_hash(IList<Material> materials)
        {
            var val = 0;
            for (var i = 0; i < materials.Count; i++)
            {
                val = val * 31 + materials[i].GetInstanceID();
            }

            return val;
        }
        
        /// <summary>
        /// Returns the cached atlas for this exact material sequence or builds and stores a new
        /// one; the caller still has to call Use to count itself.
        /// </summary>
        internal static MaterialList Get(IList<Material> materials)
        {
            var id   = calc_hash(materials);
            if (s_cache.TryGetValue(id, out var ml)) return ml;
            ml = new MaterialList(id);
            ml.build(materials);
            s_cache.Add(id, ml);
            return ml;
        }

        /// <summary>
        /// MainTex must stay first, because collect_info takes each material's packing size from
        /// index 0 only.
        /// </summary>
        private static readonly int[] support_properties =
        {
            ShaderProperty.MainTex,
            ShaderProperty.NoiseTex,
            ShaderProperty.ControlTex,
            ShaderProperty.IlluminTex
        };

        public Material material { get; private set; }

        private const int                             START_SIZE = 512;
        private const int                             MAX_SIZE   = 1024;
        /// <summary>
        /// Uses half-float render textures when the device supports them, otherwise 8-bit ARGB.
        /// </summary>
        private static readonly RenderTextureFormat   s_rt_fmt = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf) ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.ARGB32;
        /// <summary>
        /// Shared scratch space holding one packing area per input material, so a build takes at
        /// most 15 materials, the same as the unit cap in MeshInstance.
        /// </summary>
        private static readonly TextureArea[]         s_areas  = new TextureArea[15];
        /// <summary>
        /// One packer is shared by every build, so builds run one at a time.
        /// </summary>
        private static readonly IRectPack             s_packer = new RectPack(START_SIZE, START_SIZE);
        private readonly        int                   _id;
        private                 int                   _referenceCount;
        private                 bool                  _disposed;
        /// <summary>
        /// One atlas per property found on any input, in the order the properties list was filled.
        /// </summary>
        private                 RenderTexture[]       _textures;
        private                 mat_slot[]            _slots;


        public MaterialList(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Linear search by instance ID. A material that was not packed gets Vector4.zero, which
        /// maps every UV to the origin.
        /// </summary>
        public Vector4 GetTextureOffset(Material mat)
        {
            var id = mat.GetInstanceID();
            for (var i = 0; i < _slots.Length; i++)
            {
                var v = _slots[i];
                if (v.material != id) continue;
                return v.textureOffset;
            }

            return Vector4.zero;
        }

        private void build(IList<Material> materials)
        {
            s_packer.Clear();
            s_packer.Reset(START_SIZE, START_SIZE);
            pack(s_packer, materials);
        }


        private void pack(IRectPack pack, IList<Material> materials)
        {
            var size = materials.Count;
            using var propertiesScope = new RecycleListVO<int>();
            var       properties  = propertiesScope.list;
            // Collects the union of texture properties and each material's MainTex size into
            // s_areas.
            for (var i = 0; i < materials.Count; i++)
            {
                collect_info(i, materials[i], properties);
            }

            // A false result means the atlas outgrew the size limit. The exception leaves build
            // before Get adds the entry, so nothing is cached.
            if (!try_pack(pack, size)) throw new Exception($"pack error, {materials[0]}");
            pack.GetPowerPackSize(out var rw, out var rh);
            _textures = new RenderTexture[properties.Count];
            for (var i = 0; i < _textures.Length; i++)
            {
                var rt = new RenderTexture(rw, rh, 0, s_rt_fmt);
                // The render texture's mipmaps are regenerated when it is rendered into, which
                // covers the blits below.
                rt.useMipMap       = true;
                rt.autoGenerateMips = true;
                _textures[i]       = rt;
            }

            // The reciprocals turn pixel rects into 0..1 UVs: a 256x256 rect at (512, 0) in a
            // 1024x1024 atlas becomes (0.5, 0, 0.25, 0.25).
            float wwf     = 1f / rw;
            float whf     = 1f / rh;
            _slots = new mat_slot[size];
            for (var i = 0; i < materials.Count; i++)
            {
                // s_areas was sorted by area, so area.id maps a packed entry back to its material.
                // _slots is filled in packed order, which works because GetTextureOffset searches
                // by ID.
                var area     = s_areas[i];
                var material = materials[area.id];
                // Entries that Pack left at status 0 get no blit and no slot.
                if (area.status == 0) continue;

                var rect = new Rect(area.x, area.y, area.width, area.height);
                for (var j = 0; j < properties.Count; j++)
                {
                    // A material with no texture for a property leaves its region of that
                    // property's atlas untouched.
                    var texture = material.GetTexture(properties[j]) as Texture2D;
                    if (!texture) continue;
                    TextureCopier.GraphicBlit(rect, texture, _textures[j]);
                }

                var tp = new Vector4(rect.x * wwf, rect.y * whf, rect.width * wwf, rect.height * whf);
                var s  = new mat_slot() { material = material.GetInstanceID(), textureOffset = tp };
                _slots[i] = s;
            }

            {
                // The combined material is created from the first input and then pointed at the
                // atlases. The hex cache key in its name tells atlases apart.
                var mat = materials[0];
                this.material = mat.CreateMaterial();
                for (var i = 0; i < properties.Count; i++)
                {
                    this.material.SetTexture(properties[i], _textures[i]);
                }
                this.material.name = $"__material_list_[{_id:X}]__";
            }
        }

        /// <summary>
        /// Adds each supported property the material has a texture for to properties, once per
        /// property. It records only the MainTex size as the material's packing area.
        /// </summary>
        private static void collect_info(int index, Material m, ICollection<int> properties)
        {
            for (var i = 0; i < support_properties.Length; i++)
            {
                var p       = support_properties[i];
                var texture = m.HasProperty(p) ? (Texture2D)m.GetTexture(p) : null;
                if (texture && !properties.Contains(p))
                {
                    properties.Add(p);
                }

                if (i != 0 || !texture || texture == null) continue;
                var info = new TextureArea()
                {
                    width  = texture.width,
                    height = texture.height,
                    id     = index
                };
                s_areas[index] = info;
            }
        }

        /// <summary>
        /// Packs the largest areas first and grows the canvas after each failure. Height doubles on
        /// odd tries and width on even ones, so 512x512 becomes 512x1024, then 1024x1024, 1024x2048
        /// and 2048x2048. A failure at that last size returns false, because both sides then exceed
        /// MAX_SIZE.
        /// </summary>
        private static unsafe bool try_pack(IRectPack pack, int size)
        {
            RectPack.Sort(s_areas, size, RectPackMethod.Area);
            fixed (TextureArea* list = s_areas)
            {
                var i = 0;
                pack.Reset(START_SIZE, START_SIZE);
                while (i++ < 100)
                {
                    // Status is cleared before every attempt so a failed layout leaves no stale
                    // placements.
                    clear_infos(list, size);
                    // Pack returning false means every area was placed.
                    if (!pack.Pack(list, size)) return true;
                    if (pack.width <= MAX_SIZE || pack.height <= MAX_SIZE)
                    {
                        var uw = i % 2 == 0 ? pack.width << 1 : pack.width;
                        var uh = i % 2 == 1 ? pack.height << 1 : pack.height;
                        pack.Reset(uw, uh);
                    }
                    else return false;
                }
            }

            return true;
        }

        private static unsafe void clear_infos(TextureArea* list, int size)
        {
            for (var i = 0; i < size; i++)
            {
                list[i].status = 0;
            }
        }

        /// <summary>
        /// Each user of a cached atlas must pair Use with one Release.
        /// </summary>
        public void Use()
        {
            _referenceCount++;
        }

        /// <summary>
        /// The count is clamped at zero. Reaching zero destroys the textures and material and
        /// removes the entry, so a later Get with the same materials builds a fresh atlas.
        /// </summary>
        public void Release()
        {
            _referenceCount--;
            if (_referenceCount < 0) _referenceCount = 0;
            if (_referenceCount == 0)
            {
                dispose();
            }
        }

        private void dispose_texture()
        {
            if (_textures != null)
            {
                for (var i = 0; i < _textures.Length; i++)
                {
                    var texture = _textures[i];
                    if (!texture) continue;
                    GameObject.DestroyImmediate(texture);
                }

                _textures = null;
            }

            if (material)
            {
                GameObject.DestroyImmediate(material);
                material = null;
            }

        }
        /// <summary>
        /// The _disposed flag makes this run only once per instance.
        /// </summary>
        private void dispose()
        {
            if (_disposed) return;
            _disposed = true;
            dispose_texture();
            s_cache.Remove(_id);
        }

        /// <summary>
        /// Links a source material's instance ID to its atlas rectangle as x, y, width and height
        /// in UV units.
        /// </summary>
        private struct mat_slot
        {
            internal int     material;
            internal Vector4 textureOffset;
        }
    }
}
