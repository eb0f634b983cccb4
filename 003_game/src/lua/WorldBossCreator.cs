/*
 * Spawns and removes world bosses by npc id. A creator's Start refuses an npc already in the
 * static boss map or one lacking an instance or area. Otherwise it registers itself, makes the npc
 * and moves it to a random point of its area. It then either runs the BecomeVisible act tree while
 * ticking on the entity manager's main thread, or shows the npc idle at once. The remover aborts
 * any running creator and sets the npc inactive, then plays BecomeInVisible or hides it. The map
 * is emptied when the entity manager clears.
 */
using pure.lua;
using pure.ticker;
using pure.utils.debug;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.scenetree;
using game.manager;
using game.mono.data;
using game.mono.data.npc;
using game.mono.mono;
using XLua;

namespace game.lua
{
    [LuaNameSpace]
    [LuaCallCSharp]
    public class WorldBossCreator_Template : ITicker
    {
        /// <summary>
        /// Keyed by npc id; a creator stays here from do_start until its tree finishes or Abort
        /// runs, which blocks a second Start for the same npc in the meantime.
        /// </summary>
        private static readonly Dictionary<int,WorldBossCreator_Template> bossMap = new Dictionary<int,WorldBossCreator_Template>();

        static WorldBossCreator_Template()
        {
            EntityManager.ClearCallback += bossMap.Clear;
        }
        
        public static bool TryGet(int npcId,out WorldBossCreator_Template t)
        {
            return bossMap.TryGetValue(npcId,out t);
        }
        
        private readonly int _npcId;
        private SceneActRunner_Normal _tree;
        private NpcInstance_Dll _instance;
        private WorldBossArea_Dll _area;

        public int npcId => _npcId;
        public WorldBossCreator_Template(int npcId)
        {
            _npcId = npcId;
        }

        /// <summary>
        /// Returns the instance id on success and -1 when a creator for this npc is already
        /// registered or its instance or area is missing; a second Start while the reveal tree
        /// still ticks gives -1.
        /// </summary>
        public long Start()
        {
            if (bossMap.ContainsKey(_npcId)) return -1;
            if (!NpcInstance_Dll.TryGet(_npcId, out _instance))
            {
                GlobalLogger.Error($"no template npcinstance found for boss {_npcId}");
                return -1;
            }

            if (!WorldBossArea_Dll.TryGetArea(_npcId, out _area))
            {
                GlobalLogger.Error($"no area found for boss {_npcId}");
                return -1;
            }
            do_start();
            return _instance.id;
        }


        /// <summary>
        /// Leaves the main-thread ticker and the boss map before exiting the tree, so no later Tick
        /// reaches an exited tree and a later Start for the npc can run.
        /// </summary>
        public void Abort()
        {
            EntityManager.mainThread.Remove(this);
            bossMap.Remove(_npcId);
            _tree?.Exit();
        }


        /// <summary>
        /// Registers the creator, makes the boss when it is not made yet and places it at a random
        /// point of its area. With a BecomeVisible act the boss starts hidden and inactive and the
        /// act's tree reveals it while this creator ticks; otherwise it shows at once in Idle.
        /// </summary>
        private void do_start()
        {
            bossMap[_npcId] = this;
            _instance.Make();
            var entity = _instance.entity;
            // If Make leaves no entity, the creator still registers and joins the ticker; its
            // first Tick finds no tree and removes it again.
            if (entity != null)
            {
                entity.MoveTo(_area.area.GetRandomPosition());
                if (entity.actionCollection.TryGet(ActionType.BecomeVisible, ActionPhase.Normal, out var si) && si.root != null)
                {
                    entity.visible = false;
                    entity.mode = ActionMode.InActivate;
                    _tree = new SceneActRunner_Normal(si.root);
                    _tree.SetEntity(entity);
                    _tree.Enter();
                }
                else
                {
                    entity.visible = true;
                    entity.mode = ActionMode.Idle;
                }
            }
            EntityManager.mainThread.Add(this);
        }

        /// <summary>
        /// Steps the act tree and drops it once Done. With no tree left, the creator leaves the
        /// ticker and frees its npc id.
        /// </summary>
        void ITicker.Tick(double now)
        {
            if (_tree != null)
            {
                _tree.Tick(now);
                if (_tree.Done)
                {
                    _tree = null;
                }
            }
            if (_tree == null)
            {
                EntityManager.mainThread.Remove(this);
                bossMap.Remove(_npcId);
            }
        }
    }
    public class WorldBossRemover_Template : ITicker
    {
        private readonly int _npcId;
        private SceneActRunner_Normal _tree;
        
        public WorldBossRemover_Template(int npcId)
        {
            _npcId = npcId;
        }

        /// <summary>
        /// An active creator is aborted first, so its reveal tree cannot keep running against an
        /// npc that is being removed.
        /// </summary>
        public void Execute()
        {
            //boss
            if(WorldBossCreator_Template.TryGet(_npcId,out var t))
            {
                t.Abort();
            }
            
            if (!NpcInstance_Dll.TryGet(_npcId, out var inst))
            {
                return;
            }
            var entity = inst.entity;
            if(entity == null) return;
            if (!(entity.data is Aux_Npc aux)) return;
            // Read before mode is overwritten, so an npc that was already inactive or dead is only
            // hidden, without the disappear act.
            var alreadyDead = entity.mode is ActionMode.InActivate or ActionMode.Dead;
            entity.mode = ActionMode.InActivate;
            
            if (!alreadyDead && entity.actionCollection.TryGet(ActionType.BecomeInVisible, ActionPhase.Normal, out var si))
            {
                var act = si.root;
                if (act != null)
                {
                    _tree = new SceneActRunner_Normal(act);
                    _tree.SetEntity(entity);
                    _tree.Enter();
                    // With a disappear tree, visibility is left to the tree and the remover ticks
                    // until it is done.
                    EntityManager.mainThread.Add(this);
                    return;
                }
                // A BecomeInVisible entry with no root act falls back to hiding the npc at once.
                entity.visible = false;
            }
            else
            {
                entity.visible = false;
            }
        }

        /// <summary>
        /// Ticks the disappear tree until Done, then leaves the ticker; the remover holds no map
        /// entry, so nothing else needs clearing.
        /// </summary>
        void ITicker.Tick(double now)
        {
            if (_tree != null)
            {
                _tree.Tick(now);
                if (_tree.Done)
                {
                    _tree = null;
                }
            }

            if (_tree == null)
            {
                EntityManager.mainThread.Remove(this);
                
            }
        }
    }
}
