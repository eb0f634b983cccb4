/*
 * When an entity enters the invoker's area, makes the npc's entity cast the configured skill once
 * at it through an AttackRunner. Only one run exists at a time, and entries during a run are
 * ignored; a run start calls AddToManager, and Tick calls RemoveFromManager once no run is left.
 * If the skill resource cannot be obtained, the listener is removed until the next enable.
 */
using game.lua;
using game.ai.entity;
using game.ai.firefx;
using game.ai.machine.vo;
using game.manager;
using game.mono.data;
using game.mono.data.npc;
using game.mono.mono;
using game.physic;
using pure.utils.debug;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.Serialization;

namespace game.mono.area
{
    public abstract class AreaSkill_Dll : TickableMono
    {
        public int skill = -1;
        public NpcInstance_Dll npc;

        public EventAreaInvoke_Dll invoker;
        private AttackRunner _runner;

        protected override void OnEnable()
        {
            if (!npc) return;
            if (invoker)
                invoker.AddListener(on_entity_in_out);
        }

        private void on_entity_in_out(IMovable entity, bool enter)

        {
            if (!enter) return;
            if (_runner != null) return;
            var en = npc.entity;
            if (en == null || !en.active) return;
            if (BridgeSkillUtils.GetOrCreateTempSkill(skill, out var resource))
            {
                _runner = new AttackRunner();
                _runner.SetEntity(en)
                    .SetVO(resource)
                    .Enter();
                // The entering entity becomes the caster's current target; Tick clears it when the
                // run is done.
                en.targets.Set(TargetType.Current, entity as IModelEntity);
                AddToManager();
            }
            else
            {
                invoker.RemoveListener(on_entity_in_out);
            }
        }

        public override void Tick(double now)
        {
            if (_runner != null)
            {
                _runner.Tick(now);
                if (_runner.Done)
                {
                    _runner.Exit();
                    _runner = null;
                    
                    npc.entity.targets.Set(TargetType.Current, null);
                }
            }
            else
                RemoveFromManager();
        }

        protected override void OnDisable()
        {
            if (invoker)
                invoker.RemoveListener(on_entity_in_out);
        }
    }
}
