/*
 * Keeps a vehicle body trailing an NPC entity. OnEnable collects the animator, renderers and
 * materials, then starts a coroutine that waits for npc.entity to exist and attaches this
 * component to it. After that, the entity drives Enter, which syncs visibility, and Tick. Tick
 * places the cart a fixed distance from the entity, turns it to face the entity, and copies the
 * entity's animation and shader state onto the cart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using game.ai.entity;
using game.physic;
using pure.ticker;
using pure.utils.color;
using pure.ui;
using pure.database.kv;
using pure.refactor;
using pure.stateMachine;
using pure.utils.memory;
using pure.utils.mathTools;
using pure.utils.debug;

namespace game.mono.data.npc
{
    // 一般用于载具
    // 载具是坐骑
    public abstract class NpcCart_Dll : MonoBehaviour , IRenderable , IAuxInternalTick
    {
        public NpcInstance_Dll npc;
        /// <summary>
        /// The distance in world units that each tick keeps between the entity's position and the
        /// cart.
        /// </summary>
        public float distance = 2.0f;

        public GameObject body;
        private IModelEntity _entity;

        /// <summary>
        /// Both lists are refilled in each OnEnable from the cart's own hierarchy, then passed to
        /// the shader collection every tick.
        /// </summary>
        private readonly RecycleList<Renderer> _renderers = new RecycleList<Renderer>();
        private readonly RecycleList<Material> _materials = new RecycleList<Material>();

        private readonly AnimCollection.Collection _ac = new AnimCollection.Collection();
        private readonly ShaderCollection.Collection _sc = new ShaderCollection.Collection();

        private bool _visible = true;
        private Animator _animator;
        
        /// <summary>
        /// The body's active state changes only when the value actually changes, so repeated writes
        /// of the same value do nothing.
        /// </summary>
        bool IRenderable.visible { 
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    GameObjectUtils.SetActive(body, _visible);
                }
            }
        }

        /// <summary>
        /// Enter and Tick read _entity, so the attached entity must be an IModelEntity.
        /// </summary>
        void IAuxiliary.SetEntity(IEntity val)
        {
            _entity = val as IModelEntity;
        }

        /// <summary>
        /// Needs a body that is a different object from this GameObject. GetComponentsInChildren
        /// with a list argument replaces that list's contents, and the material list is cleared by
        /// hand before the renderers' materials are added.
        /// </summary>
        protected void OnEnable()
        {
            if(!body) return;
            if (!body || body == gameObject)
            {
                GlobalLogger.Error($"{this} body is wrong");
                return;
            }
            _animator = body.GetComponentInChildren<Animator>();
            GetComponentsInChildren(_renderers.list);
            _materials.list.Clear();

            for (int i = 0; i < _renderers.Count; i++)
            {
                Renderer r = _renderers[i];
                _materials.AddRange(RuntimeObject.GetMaterials(r));
            }

            StartCoroutine(delay());
        }

        /// <summary>
        /// Stops at once if npc is not set. Otherwise it waits one frame at a time until the NPC
        /// has an entity, which NpcInstance_Dll.Make creates, and then attaches the cart.
        /// </summary>
        IEnumerator delay()
        {
            while (!npc) yield break;
            while(npc.entity == null) yield return null;
            npc.entity.Attach(this);
        }
        
        void IAuxiliary.Enter()
        {
            // This writes the field directly and skips the change check, so the body's active
            // state matches the entity even when _visible already held that value.
            _visible = _entity.visible;
            GameObjectUtils.SetActive(body, _visible);
        }

        void ITicker.Tick(double now)
        {
            // Example: entity at (0,0,0), cart at (3,0,4), distance 2. Then dir is (0.6,0,0.8) and
            // the cart moves to (1.2,0,1.6). If the cart sits exactly on the entity, dir
            // normalizes to zero and the cart stays on it.
            var cnews = _entity.position;
            var dir = (transform.position - cnews).normalized;
            
            transform.position = cnews + dir * distance;
            
            // The orientation is taken from -dir, which points from the cart toward the entity,
            // and is applied as a yaw only.
            var orientation = VectorMath.CalcOrientation(-dir);
            transform.rotation = Quaternion.Euler(new Vector3(0.0f, orientation, 0.0f));
            
            // animation
            _ac.Update(_animator , _entity.animCollection.main);
            _sc.Update(_materials , _renderers , _entity.shaderCollection.main);
        }

        void IAuxiliary.Exit()
        {
        }

        ColorMatrix IRenderable.colorTransform { get; set; }
    }
}
