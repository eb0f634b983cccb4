/*
 * Attaches a label to the entity, built from a prefab and decorated by a Lua script, and loads the
 * prefab asynchronously. OnStart always succeeds and returns early without attaching anything when
 * Lua is not initialised, the lua name is empty, or the prefab is not in the asset database.
 * Otherwise the aux_reader auxiliary carries on the work after the node has finished.
 */
using System;
using game.ai.entity;
using pure.assetdb;
using pure.behavior;
using pure.database.tree;
using pure.lua;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.ticker;
using pure.utils.task;
using UnityEngine;

namespace game.ai.machine {
    public class AIAct_InitLabel : CpxAction {
        public string prefab;
        public string lua;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.COMPLETE;
            var entity = input.GetEntity<IModelEntity>();
            if (!LuaManager.inited) return;
            if (string.IsNullOrEmpty(this.lua)) return;
            if (!AssetUtils.Contains<GameObject>(prefab)) return;
            entity.Attach(new aux_reader(this));
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => BehaviorStatus.Success;

        /// <summary>
        /// Stays on the entity only until the prefab load finishes: Enter starts the read, Tick
        /// polls it on each tick, then the label is attached and the reader detaches itself.
        /// </summary>
        class aux_reader : IAuxInternalTick {
            AIAct_InitLabel _def;
            IModelEntity _entity;
            IAssetTask<GameObject> _reader;

            internal aux_reader(AIAct_InitLabel def) { _def = def; }

            void IAuxiliary.SetEntity(IEntity entity) { this._entity = (IModelEntity) entity; }

            void IAuxiliary.Enter() { _reader = AssetUtils.Read<GameObject>(_def.prefab, AssetLife.SceneLife); }

            void IAuxiliary.Exit() { }

            void ITicker.Tick(double now) {
                if (!_reader.isDone) return;
                var template = _reader.asset;
                // A load that finishes without an asset attaches no label, but the reader still
                // detaches, so it never tries again.
                if (template) _entity.Attach(new SimpleLabel(template)).Add(new LabelDeco_Lua(_def.lua));
                _entity.Detach(this);
            }
        }
    }
}
