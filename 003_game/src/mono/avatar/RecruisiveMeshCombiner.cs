/*
 * Merges a character's parts into one mesh on smr, with one submesh per distinct material. Each
 * part's materials come from its avatar info, or from a variant matched on the part slot's
 * variant. That variant's effects for the slot's bone are handed to skinEffect. Parts are first
 * merged per material into temporary meshes, which are then stacked as submeshes of the final
 * mesh. Only that final mesh is owned here: each successful Combine replaces it, and Dispose
 * destroys it.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.avatar
{
    public class RecruisiveMeshCombiner : IDisposable
    {
        public SkinnedMeshRenderer smr;

        /// <summary>
        /// Shared condition array; Combine overwrites element 0's value with each part's slot
        /// variant.
        /// </summary>
        [PublicAPI]
        public SkinVariantCondition[] conditions =
        {
            new SkinVariantCondition { name = "enhance"},
        };

        public SkinBoneEffect skinEffect;
        private Mesh _mesh;

        public void Combine(List<AvatarPart> avatars)
        {
            AvatarInfo_Dll.Sort(avatars);
            using var infosScope = new RecycleListVO<AvatarCombineInfo>();
            using var meshesScope = new RecycleListVO<Mesh>();
            using var materialsScope = new RecycleListVO<Material>();
            var       infos      = infosScope.list;
            var       materials  = materialsScope.list;
            // Parts without avatar info or a mesh contribute nothing.
            foreach (var t in avatars)
            {
                if (!t.avatar) continue;
                var info = t.avatar;
                if (!info.mesh) continue;
                var ci = new AvatarCombineInfo() { info = t, materials = info.materials };
                var sk = info.effects;
                conditions[0].value = t.slot.variant;
                if (info.TryGet(conditions, out var out_sk))
                {
                    ci.materials = out_sk.materials;
                    sk           = out_sk.effects;
                }

                // Unique materials in first-seen order; submesh i of the result uses materials[i].
                foreach (var mat in ci.materials)
                {
                    if (!materials.Contains(mat)) materials.Add(mat);
                }

                if (skinEffect != null && sk != null)
                {
                    foreach (var se in sk)
                    {
                        // Only effects whose partId equals the slot's bone are passed on, and
                        // SkinBoneEffect keeps them only when a bone with that name is registered.
                        if (se.partId == t.slot.bone) skinEffect.Add(se);
                    }
                }

                infos.Add(ci);
            }

            // With no materials, smr and any earlier mesh stay as they were.
            if (materials.Count == 0) return;
            var meshes       = meshesScope.list;
            // Example: part A with [m1, m2] and part B with [m2] give materials [m1, m2]. The m1
            // mesh takes A's submesh 0, and the m2 mesh merges A's submesh 1 with B's submesh 0.
            foreach (var mat in materials)
            {
                using var instancesScope = new RecycleListVO<CombineInstance>();
                var ins     = instancesScope.list;
                foreach (var info in infos)
                {
                    var avatar = info.avatar;
                    if (!avatar) continue;
                    if (!avatar.mesh) continue;
                    var mats = info.materials;
                    var id   = -1;
                    // The first slot holding mat picks the source submesh, so a repeat of the same
                    // material on one part is not merged.
                    for (var j = 0; j < mats.Length; j++)
                    {
                        if (mats[j] != mat) continue;
                        id = j;
                        break;
                    }

                    if (id == -1) continue;
                    var com = new CombineInstance
                    {
                        subMeshIndex = id,
                        mesh         = avatar.mesh,
                        transform    = Matrix4x4.identity
                    };
                    ins.Add(com);
                }

                if (ins.Count == 0) continue;
                var mesh = new Mesh();
                // Merged into a single submesh; useMatrices is false, so the identity transforms
                // are ignored.
                mesh.CombineMeshes(ins.ToArray(), true, false);
                meshes.Add(mesh);
            }

            if (meshes.Count == 0) return;
            using var merge  = new RecycleListVO<CombineInstance>();
            var       result = merge.list;
            for (var i = 0; i < meshes.Count; i++)
            {
                var ins = new CombineInstance
                {
                    mesh         = meshes[i],
                    subMeshIndex = 0,
                    transform    = Matrix4x4.identity
                };
                result.Add(ins);
            }

            if (result.Count == 0) return;
            // The previous combined mesh is destroyed only after the material meshes were built.
            do_dispose(true);
            _mesh = new Mesh { name = "__combine_mesh__", hideFlags = HideFlags.DontSave };
            // mergeSubMeshes false keeps one submesh per material mesh, in materials order; the
            // temporary meshes are destroyed right after.
            _mesh.CombineMeshes(result.ToArray(), false, false);
            foreach (var m in meshes) GameObject.DestroyImmediate(m);
            smr.sharedMesh      = _mesh;
            smr.sharedMaterials = materials.ToArray();
        }

        private void do_dispose(bool disposing)
        {
            if (!disposing) return;

            if (_mesh)
            {
                GameObject.DestroyImmediate(_mesh);
                _mesh = null;
            }
        }

        private struct AvatarCombineInfo
        {
            public AvatarPart   info;
            public Material[]   materials;
            public AvatarInfo_Dll avatar => info.avatar;
        }

        /// <summary>
        /// The finalizer path does nothing, so the mesh is freed only by Dispose or the next
        /// Combine.
        /// </summary>
        ~RecruisiveMeshCombiner()
        {
            do_dispose(false);
        }

        public void Dispose()
        {
            do_dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
