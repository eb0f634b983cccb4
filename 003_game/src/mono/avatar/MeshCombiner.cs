/*
 * Merges a character's parts into one skinned renderer. MeshCombiner keeps handing the remaining
 * parts to a new MeshInstance, which takes as many as fit one batch and merges them into one mesh.
 * When a batch uses several materials, it also gets an atlas material from MaterialList, with UVs
 * remapped into the atlas. The batch meshes then become the renderer's mesh, with one submesh and
 * one material per batch. Instances share static scratch lists, so batches are built one at a
 * time; Dispose frees the instances and the generated mesh.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using JetBrains.Annotations;
using pure.scene.asset;
using pure.utils.atlaspack;
using pure.utils.material;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.avatar
{
    //负责合并SkinnedMeshRenderer
    internal class MeshCombiner : IDisposable
    {
        private readonly int _lod;
        private          Mesh _generateMesh;
        /// <summary>
        /// Pooled list that Dispose returns to the pool.
        /// </summary>
        private List<MeshInstance> _instances = ListPool<MeshInstance>.Get();

        public MeshCombiner(int lod)
        {
            _lod = lod;
        }

        /// <summary>
        /// One-element scratch array for assigning a single material without allocating.
        /// </summary>
        private static readonly Material[] s_mats = new Material[1];

        /// <summary>
        /// The main-bone part goes to index 0 first. Each Collect removes at least the first
        /// remaining part, so the loop ends when avatars is empty, which consumes the list unless
        /// the 100-batch cap is hit.
        /// </summary>
        internal void Execute(SkinnedMeshRenderer smr, List<AvatarPart> avatars, RenderSlot main)
        {
            AvatarInfo_Dll.Sort(avatars);
            var safe = 0;
            while (safe++ < 100 && avatars.Count > 0)
            {
                var instance = new MeshInstance(_lod);
                instance.Collect(avatars, main);
                _instances.Add(instance);
            }

            var cnt = _instances.Count;
            // With a single batch, its mesh and material are assigned directly and no extra mesh
            // is created.
            if (cnt == 1)
            {
                combine_single_instance(smr);
                return;
            }

            if (cnt > 1)
            {
                combine_multi_instance(smr);
            }
        }

        private void combine_single_instance(SkinnedMeshRenderer smr)
        {
            var       instance = _instances[0];
            smr.sharedMesh = instance.mesh;
            s_mats[0]      = instance.material;
            smr.sharedMaterials = s_mats;
            // Cleared so the static array keeps no reference to the material.
            s_mats[0] = null;
        }

        /// <summary>
        /// Each batch becomes its own submesh because mergeSubMeshes is false, and mats[i] is the
        /// material for submesh i. useMatrices false leaves vertices untransformed.
        /// </summary>
        private void combine_multi_instance(SkinnedMeshRenderer smr)
        {
            var combines = new CombineInstance[_instances.Count];
            var mats     = new Material[combines.Length];
            for (var i = 0; i < combines.Length; i++)
            {
                var instance = _instances[i];
                combines[i] = new CombineInstance { mesh = _instances[i].mesh };
                mats[i]     = instance.material;
            }

            _generateMesh = new Mesh { name = "__multi_avatar_combine__", hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild };
            _generateMesh.CombineMeshes(combines, false, false);
            
            smr.sharedMesh      = _generateMesh;
            smr.sharedMaterials = mats;
        }

        /// <summary>
        /// Disposes every batch, which releases their atlas references, returns the pooled list and
        /// destroys the combined mesh. Calling it again does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_instances != null)
            {
                for (var i = 0; i < _instances.Count; i++)
                {
                    var instance = _instances[i];
                    instance?.Dispose();
                }

                ListPool<MeshInstance>.Release(_instances);
                _instances = null;
            }

            if (_generateMesh)
            {
                GameObject.DestroyImmediate(_generateMesh);
                _generateMesh = null;
            }
        }
    }


    /// <summary>
    /// One batch of up to 15 parts whose main textures pass a shared 1024x1024 packing test, merged
    /// into one mesh drawn with one material.
    /// </summary>
    internal class MeshInstance : IDisposable
    {
        private Material _mainMat;
        private Shader   _mainShader;
        private readonly int      _lod;

        private           Mesh           _gmesh;
        private           Mesh           _rawmesh;
        private           Material       _rawmat;
        private           MaterialList   _gmat;

        /// <summary>
        /// The atlas material when the batch needed MaterialList, otherwise the batch's single
        /// material.
        /// </summary>
        internal Material material
        {
            get
            {
                if (_gmat == null) return _rawmat;
                return _gmat.material;
            }

        }

        /// <summary>
        /// The source mesh when the batch held one unit, otherwise the merged mesh.
        /// </summary>
        internal Mesh mesh
        {
            get
            {
                if (!_rawmesh) return _gmesh;
                return _rawmesh;
            }
        }

        internal MeshInstance(int lod)
        {
            _lod = lod;
        }

        /// <summary>
        /// Shared condition buffer, refilled for each part and valid only during the current
        /// try_push.
        /// </summary>
        private static readonly SkinVariantCondition[] conditions = new SkinVariantCondition[3];

        /// <summary>
        /// The part's slot variant goes in as enhance, this batch's lod as lod and the main slot's
        /// variant as main. SkinVariant.Match compares only names a variant lists, so a variant may
        /// test any subset.
        /// </summary>
        private void fill_condition(RenderSlot main, AvatarPart part)
        {
            conditions[0] = new SkinVariantCondition { name = "enhance", value = part.slot.variant };
            conditions[1] = new SkinVariantCondition { name = "lod", value = _lod };
            conditions[2] = new SkinVariantCondition { name = "main", value = main.variant };
        }

        internal void Collect(List<AvatarPart> infos, RenderSlot main)
        {
            // The static unit list and packer are reset so packing space is not carried over from
            // the previous batch.
            s_units.Clear();
            pack.Reset(1024, 1024);
            for (var i = 0; i < infos.Count; i++)
            {
                var part = infos[i];
                // Parts without a mesh are dropped; parts that don't fit this atlas wait for the next instance.
                if (part.avatar && part.avatar.mesh && !try_push(part, main)) continue;
                // Decrementing i keeps the scan on the element that shifts into the removed slot.
                infos.RemoveAt(i--);
            }

            // A batch that only dropped parts builds nothing, so its mesh and material stay null.
            if (s_units.Count > 0) batch();
            s_units.Clear();
        }

        private static void replace_shader(Material m)
        {
        }

        struct Unit
        {
            internal Material mat;
            internal Mesh     mesh;

            internal Unit(Material m, Mesh s)
            {
                this.mat  = m;
                this.mesh = s;
            }
        }

        private static readonly List<Unit> s_units = new List<Unit>();
        private unsafe void batch()
        {
            
            using var matsScope = new RecycleListVO<Material>();
            var       mats        = matsScope.list;
            // A lone unit is used as it is: no mesh is generated and this instance owns nothing.
            if (s_units.Count == 1)
            {
                var u = s_units[0];
                _rawmat  = u.mat;
                _rawmesh = u.mesh;
                return;
            }
            
            // Distinct materials in first-seen order; this order forms the MaterialList cache key.
            for (var i = 0; i < s_units.Count; i++)
            {
                var mat = s_units[i].mat;
                if (mats.Contains(mat)) continue;
                mats.Add(mat);
            }
            
            // 合并Mesh
            var vct = 0;
            // vct totals the vertices so the UV array below matches the merged mesh.
            var ins = new CombineInstance[s_units.Count];
            for (var i = 0; i < s_units.Count; i++)
            {
                var mesh = s_units[i].mesh;
                vct += mesh.vertexCount;
                var combine = new CombineInstance { mesh = mesh };
                ins[i] = combine;
            }
            
            _gmesh = new Mesh { hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild, name = "__mesh_instance_combine__" };
            // mergeSubMeshes true gives one submesh for the batch's single material, and
            // useMatrices false keeps the source vertex positions.
            _gmesh.CombineMeshes(ins, true, false);
            
            if (mats.Count == 0) return;
            // All units share one material, so no atlas is needed and UVs stay as they are.
            if (mats.Count == 1)
            {
                _rawmat = mats[0];
                replace_shader(_rawmat);
                return;
            }

            // Several materials: get or build the shared atlas and count this instance as a user;
            // Dispose releases it.
            _gmat = MaterialList.Get(mats);
            _gmat.Use();

            // 合并材质
            var uvs  = new Vector2[vct];
            // Relies on CombineMeshes laying out each unit's vertices in ins order, so ast walks
            // the merged UV array in step.
            fixed (Vector2* all_uvs = uvs)
            {
                var ast = 0;
                for (var i = 0; i < s_units.Count; i++)
                {
                    var arr = s_units[i].mesh.uv;
                    fixed (Vector2* source = arr)
                    {
                        var cnt = arr.Length;
                        //处理一个UV数据
                        var sys = _gmat.GetTextureOffset(s_units[i].mat);
                        transfer_uv(source, all_uvs, ast, cnt, sys);
                        ast += cnt;
                    }
                }
            }

            _gmesh.uv = uvs;
        }

        /// <summary>
        /// Scales each UV into the material's atlas rect: with offset (0.5, 0, 0.25, 0.25), UV (1,
        /// 1) becomes (0.75, 0.25) and (0, 0) becomes (0.5, 0).
        /// </summary>
        private static unsafe void transfer_uv(Vector2* src, Vector2* to, int start, int size, Vector4 offset)
        {
            for (var i = 0; i < size; i++)
            {
                var uv = src[i];
                uv.x            = offset.x + uv.x * offset.z;
                uv.y            = offset.y + uv.y * offset.w;
                to[i + start] = uv;
            }
        }

        /// <summary>
        /// Used only to test whether a part's main texture still fits this batch; Collect resets it
        /// to 1024x1024.
        /// </summary>
        private static readonly IRectPack pack = new RectPack(1024, 104, 0);
        private static readonly TextureArea[] test = new TextureArea[1];



        /// <summary>
        /// Returns true when the part was added, or when it has no materials while the batch is
        /// empty, in which case Collect drops it. Returns false when the part must wait for a later
        /// batch: it has no materials but the batch is not empty, the batch already holds 15 units,
        /// or its main texture no longer fits. Only the part's first material is used.
        /// </summary>
        private bool try_push(AvatarPart part, RenderSlot main)
        {
            fill_condition(main, part);
            // A matching variant's materials replace the base materials.
            var mats = part.avatar.TryGet(conditions, out var sk) ? sk.materials : part.avatar.materials;
            if (mats.Length == 0 || s_units.Count >= 15) return s_units.Count == 0;
            var mat = mats[0];
            var tex = mat.HasProperty(ShaderProperty.MainTex) ? mat.GetTexture(ShaderProperty.MainTex) : null;
            if (tex)
            {
                test[0] = new TextureArea { width = tex.width, height = tex.height };
                // Pack reports true when the area did not fit; the first unit always goes in.
                if (pack.Pack(test) && s_units.Count > 0) return false;
            }

            if (!_mainMat)
            {
                _mainMat = mat;
                _mainShader = mat.shader;
            }

            s_units.Add(new Unit(mat, part.avatar.mesh));
            return true;
        }

        /// <summary>
        /// Destroys only the generated mesh and releases the atlas; raw meshes and materials belong
        /// to the part assets and are left alone.
        /// </summary>
        public void Dispose()
        {
            if (_gmesh)
            {
                GameObject.DestroyImmediate(_gmesh);
            }

            _gmesh = null;
            if(_gmat!=null) _gmat.Release();
            _gmat = null;
        }
    }
}
