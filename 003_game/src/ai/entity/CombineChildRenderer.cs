/*
 * Builds and maintains one child model of an entity from its render collection entry. The entry
 * holds a main slot, handled by display mode, and optional part slots that are loaded and merged
 * into the main skinned mesh. Each tick, check_renderparts compares the current slots with the
 * cached ones and records a Prefab or Mesh invalidation. Any invalidation starts build_process, an
 * iterator advanced once per tick so that loading can span frames. Animator and shader updates are
 * skipped while a build is pending. _psource records where the model came from, and RemoveModel
 * uses it to choose between deactivating the model and destroying it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using game.ai.auxliliary;
using game.manager;
using game.mono.avatar;
using game.mono.data;
using game.mono.data.npc;
using game.mono.shadow;
using pure.assetdb;
using pure.database;
using pure.physic;
using pure.scene.asset;
using pure.utils.color;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;
using Object = UnityEngine.Object;

namespace game.ai.entity
{
    public class CombineChildRenderer : ChildRendererCore
    {
        /// <summary>
        /// Bit flags recording how the current model was obtained. build_process can combine them;
        /// for example, a loaded main model with merged parts gives Load | Combined.
        /// </summary>
        [Flags]
        private enum prefab_source
        {
            SceneNpc = 1,
            Load = 1<<1,
            Combined=1<<2
        }


        /// <summary>
        /// Part slots keyed by bone hash. An entry whose prefab is null is loaded on the next
        /// build.
        /// </summary>
        private readonly Dictionary<int, AvatarPart> _parts = new Dictionary<int, AvatarPart>();

        private RenderSlot _main;
        private Renderer _renderer;
        private IEnumerator _process;
        private Material[] _materials;
        private Animator _animator;

        /// <summary>
        /// Collects the FbxBone_Dll components of the main model. It is stopped while meshes are
        /// combined and played again when a build finishes or rendering turns on.
        /// </summary>
        private readonly SkinBoneEffect _skinEffect = new SkinBoneEffect();
        /// <summary>
        /// Last applied renderer enabled state, so update_renderer only touches the renderer when
        /// this changes.
        /// </summary>
        private bool _rendering;
        private RecruisiveMeshCombiner _combine;
        private NpcInstance_Dll _npc;
        private InvalidateCache _invalid;

        private prefab_source _psource;

        private readonly AnimCollection.Collection _ac = new AnimCollection.Collection();
        private readonly ShaderCollection.Collection _sc = new ShaderCollection.Collection();

        public override ColorMatrix colorTransform { get; set; }


        /// <summary>
        /// Only an existing entry invalidates the mesh, so removing an absent bone costs no
        /// rebuild.
        /// </summary>
        private void remove_part(int bone)
        {
            AvatarPart value;
            if (_parts.TryGetValue(bone, out value))
            {
                _parts.Remove(bone);
                _invalid.Add(InvalidateType.Mesh);
            }
        }

        /// <summary>
        /// An unavailable slot removes the part. A changed slot clears the loaded prefab and avatar
        /// so that build_process reloads them. An equal slot leaves everything cached.
        /// </summary>
        private void change_aux(int bone, RenderSlot value)
        {
            if (!value.Available())
            {
                remove_part(bone);
                return;
            }
            AvatarPart aux;
            if (!_parts.TryGetValue(bone, out aux))
            {
                aux=new AvatarPart();
                _parts.Add(bone, aux);
            }
            if (aux.slot != value)
            {
                aux.slot = value;
                aux.prefab = null;
                aux.avatar = null;
                _invalid.Add(InvalidateType.Mesh);
            }
        }

        /// <summary>
        /// Reads this child's RenderPart by namehash. A changed main slot marks Prefab, and each
        /// part slot goes through change_aux, which may mark Mesh.
        /// </summary>
        private void check_renderparts()
        {
            RenderPart rp = entity.renderCollection[namehash];
            if (_main != rp.main)
            {
                _main = rp.main;
                _invalid.Add(InvalidateType.Prefab);
            }
            for (int i = 0; i < rp.Count; i++)
            {
                int bone;
                RenderSlot aux;
                rp.Get(i, out bone, out aux);
                change_aux(bone,aux);
            }

        }

        private void update_animator()
        {
            if (!_animator) return;
            _ac.Update(_animator, entity.animCollection.main);
        }


        /// <summary>
        /// Visibility and drawing are separate. visible follows the shader collection, while
        /// drawing also needs both the entity and the mask to be visible. Example: with the entity
        /// visible but the mask hidden, targetRendering is false, so the renderer is disabled, the
        /// skin effect stops and listeners are notified once.
        /// </summary>
        private void update_renderer()
        {
            if (!_renderer) return;
            _sc.Update(_materials, _renderer, entity.shaderCollection.main);

            visible = entity.shaderCollection.GetVisible(namehash);

            var targetRendering = entity.visible && entity.shaderCollection.GetMaskVisible(namehash);

            if (targetRendering == _rendering) return;
            _rendering = targetRendering;
            _renderer.enabled = targetRendering;
            if (_rendering)
            {
                _skinEffect.Play();
            }
            else
            {
                _skinEffect.Stop();
            }
            Invoke();
        }

    

        /// <summary>
        /// A Prefab change always implies a Mesh change, because parts are merged into the main
        /// mesh. Any pending invalidation replaces the running build with a new iterator, so a slot
        /// change during loading restarts the build instead of finishing stale work. Animator and
        /// renderer updates run only once no build is in progress.
        /// </summary>
        protected override void OnTick(ref ChildContext ctx)
        {
            check_renderparts();
            if (_invalid.Contains(InvalidateType.Prefab))
            {
                _invalid.Add(InvalidateType.Mesh);
            }
            if (!_invalid.Empty())
            {
                _process = build_process();
            }
            if (_process != null && !_process.MoveNext())
            {
                _process = null;
            }
            if (_process != null)
            {
                return;
            }

            update_animator();
            update_renderer();
        }

        // rebuild instance
        IEnumerator build_process()
        {
            InvalidateCache flag = _invalid;
            // _invalid is cleared at the start, so changes found on later ticks while this build
            // runs will start a new build.
            _invalid.Clear();
            #region Main

            bool rebuildMain = flag.Contains(InvalidateType.Prefab);
           
            SkinnedMeshRenderer smr = _renderer as SkinnedMeshRenderer;

            prefab_source ps = 0;

            NpcInstance_Dll rawInst=null;
            var loader = new PrefabLoader();
            IEnumerator e;

            // A new main slot discards the old model first. DisplayNone and DisplayAnimation then
            // end the build with no model.
            if (rebuildMain)
            {
                RemoveModel();

                if (_main.rdisplay == RenderDisplay.DisplayNone) 
                {
                    yield break;
                }
                else if (_main.rdisplay == RenderDisplay.DisplayAnimation)
                {
                    yield break;
                }
                else if (_main.rdisplay == RenderDisplay.DisplayInstance)
                {
                    // A scene NPC is reused in place rather than instantiated, and its model name
                    // is given to the parent object.
                    long id = _main.prefab.ToLong();
                    if (!NpcInstance_Dll.TryGetInstance(id, out _npc))
                    {
                        GlobalLogger.Error($"{id} is not npc instance");
                        yield break;
                    }
                    model = (_npc.body ? _npc.body : _npc.gameObject);
                    parent.name = model.name;
                    GameObjectUtils.SetActive(model, true);
                    ps |= prefab_source.SceneNpc;
                    rawInst = _npc;
                }
                else if (_main.rdisplay == RenderDisplay.DisplayMain)
                {
                     // instantLoad chooses Read over Load. Either iterator is pumped one step per
                     // frame until it is done, and a missing prefab ends the build.
                     e =instantLoad ? loader.Read(_main.prefab) : loader.Load(_main.prefab);

                    while (e.MoveNext()) yield return null;

                    if (!loader.prefab)
                    {
                        yield break;
                    }

                    ps |= prefab_source.Load;
                    model = Object.Instantiate(loader.prefab);
                    rawInst = model.GetComponent<NpcInstance_Dll>();

                }
                else
                {
                    GlobalLogger.Error($"not support main rdsiplsy {_main.rdisplay}, {_main}");
                }

                // The skinned mesh stays disabled until update_renderer decides whether it should
                // draw.
                smr = model.GetComponentInChildren<SkinnedMeshRenderer>();
                if (smr)
                {
                    smr.enabled = false;
                }

                GameObjectUtils.SetActive(model, true);

                var fbxBones = model.GetComponentsInChildren<FbxBone_Dll>();

                foreach (FbxBone_Dll fb in fbxBones)
                {
                    _skinEffect.Add(fb);
                }

            }

            #endregion

            #region Parts

            // Parts merge only into a main skinned mesh, so this section is skipped when there is
            // none or when there are no parts. A part that fails to load or lacks AvatarInfo_Dll
            // ends the whole build, and none of the later steps run.
            if (smr&& _parts.Count>0)
            {
                

                foreach (var aux in _parts.Values.Where(aux=>!aux.prefab))
                {
                    e =instantLoad ? loader.Read(aux.slot.prefab) : loader.Load(aux.slot.prefab);

                    while (e.MoveNext()) yield return null;

                    if (!loader.prefab)
                    {
                        yield break;
                    }
                    aux.prefab = loader.prefab;
                    aux.avatar = aux.prefab.GetComponent<AvatarInfo_Dll>();
                    if (!aux.avatar)
                    {
                        GlobalLogger.Error($"{aux.prefab} has no Shinned Mesh Renderer");
                        yield break;
                    }
                }
                // Only parts with an avatar are merged, and the pooled list is returned when the
                // using block ends. The skin effect is stopped and any earlier combiner is
                // disposed before a new combiner writes into smr.
                using (RecycleListVO<AvatarPart> rv = new RecycleListVO<AvatarPart>())
                {
                    List<AvatarPart> lst = rv.list;

                    foreach (var aux in _parts.Values)
                    {
                        if (!aux.avatar) continue;
                        lst.Add(aux);
                    }
                    if (_combine != null)
                    {
                        _combine.Dispose();
                    }
                    _skinEffect.Stop();
                    _combine = new RecruisiveMeshCombiner {smr = smr, skinEffect = _skinEffect};
                    _combine.Combine(lst);
                    ps |= prefab_source.Load | prefab_source.Combined;
                }
            }

            #endregion

            // A main rebuild replaces the source flags. A parts-only rebuild adds to them, so
            // earlier SceneNpc or Load bits are kept.
            _psource = rebuildMain ? ps : (_psource | ps);
            // This is the initial state; update_renderer then refines it with the mask check and
            // toggles the renderer if the two differ.
            _rendering = entity.visible && visible;

            // A skinned mesh is preferred; otherwise the first MeshRenderer under the model is
            // used.
            if (smr)
            {
                _renderer = smr;
            }
            else
            {
                _renderer = model.GetComponentInChildren<MeshRenderer>();
            }

            if (_renderer && _renderer != null)
            {
                _materials = _renderer.materials;
                _renderer.enabled = _rendering;
            }

            _animator = model.GetComponentInChildren<Animator>();

            // Animation state is reset only when there is a new main model, and a parts-only
            // rebuild skips this step.
            if (rebuildMain)
            {
                _ac.Reset();
                update_animator();
            }

            _skinEffect.Play();

            // Shader state is reset on every build because _materials was just read again from the
            // renderer.
            _sc.Reset();

            update_renderer();

            #region npc

            build_npcinfo(rawInst);

            #endregion

            #region sence

            build_sense();

            #endregion

            // The last steps reset local rotation, refresh the component cache from the model,
            // attach it to its bone and notify listeners.
            model.transform.localRotation=Quaternion.identity;

            FetchComponent(model);

            AttachToBone();

            Invoke();
        }

        /// <summary>
        /// Entities whose data implements IAux_NpcData receive the NPC info. The instance is kept
        /// in _npc so that RemoveModel can release it, and a null instance changes nothing.
        /// </summary>
        private void build_npcinfo(NpcInstance_Dll inst)
        {

            if (!inst)
            {
                return;
            }

            IAux_NpcData na = entity.data as IAux_NpcData;
            if (na != null)
            {
                na.SetNpcInfo(inst);
            }
            _npc = inst;
        }


        /// <summary>
        /// True only while drawing is on and a model exists.
        /// </summary>
        public override bool IsRendering()
        {
            return _rendering && model;
        }

        public override void GetMaterials(List<Material> to)
        {
            if (_materials != null) to.AddRange(_materials);
        }

        /// <summary>
        /// Applies the model's HostSenseData_Dll, if there is one. It copies singleFocus to the
        /// entity targets and attaches its sense aux, replacing an attached Aux_Sense from another
        /// source. A PrefabShadow_Dll on the model root is linked back to the entity.
        /// </summary>
        private void build_sense()
        {
            if (!model)
            {
                return;
            }

            HostSenseData_Dll hostData = model.GetComponentInChildren<HostSenseData_Dll>();

            if (!hostData)
            {
                return;
            }

            entity.targets.oneFocus = hostData.singleFocus;

            Aux_Sense sense = entity.GetAttach<Aux_Sense>();
            if (sense != null&& sense.source!=hostData)
            {
                entity.Detach(sense);
                entity.Attach(hostData.GetAux());
            }
            else if(sense==null)
            {
                entity.Attach(hostData.GetAux());
            }

            PrefabShadow_Dll shadow = model.GetComponent<PrefabShadow_Dll>();
            if (shadow)
            {
                shadow.entity = entity;
            }

        }

        #region remove

        private void remove_scene_instance()
        {
            GameObjectUtils.SetActive(model, false);
        }

        private void remove_combine_instance()
        {
            Object.DestroyImmediate(model);
        }

        private void remove_sinple_instance()
        {
            GameObjectPool.Back(model);
            Object.DestroyImmediate(model);
        }

        /// <summary>
        /// Tears down in this order: replacements, skin bones, the NPC instance, the combiner,
        /// cached references, then the model according to its source. Combined is checked first, so
        /// it decides when several bits are set, and SceneNpc models are only deactivated.
        /// </summary>
        protected override void RemoveModel()
        {
            ClearReplace();
            _skinEffect.Clear();
            if (_npc)
            {
                _npc.Release();
                _npc = null;
            }

            if (_combine != null)
            {
                _combine.Dispose();
                _combine = null;
            }
            _materials = null;
            _animator = null;

            if ((_psource & prefab_source.Combined) != 0)
            {
                remove_combine_instance();
            }
            else if ((_psource & prefab_source.SceneNpc) != 0)
            {
                remove_scene_instance();
            }
            else
            {
                remove_sinple_instance();
            }

            Invoke();
        }

        #endregion
    }
}
