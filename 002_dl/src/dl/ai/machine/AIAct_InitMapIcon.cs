/*
 * Gives an entity a map icon built from a prefab and a Lua file. The action completes at once and
 * attaches a one-shot auxiliary to the entity. The auxiliary loads the prefab when entered and
 * polls the load on each tick. When the load is done, it installs a Lua map-icon generator on the
 * entity, re-registers the entity with MapManager and detaches itself.
 */
namespace dl.ai.machine
{
    using global::mono.ui.map;
    using pure.assetdb;
    using pure.database.tree;
    using pure.ticker;

    using game.ai.entity;
    using game.ui;
    using game.mono.range;

    using UnityEngine;
    using pure.behavior;
    using pure.stateMachine;
    using pure.stateMachine.machine;

    public class AIAct_InitMapIcon : CpxAction
    {
        public string prefab;
        public string lua;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
             base.GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
             input.GetEntity<IModelEntity>().Attach(new aux_reader(this));
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }

        class aux_reader: IAuxInternalTick
        {
            private readonly AIAct_InitMapIcon _def;
            private IModelEntity _entity;
            private IAssetTask<GameObject> _reader;

            internal aux_reader(AIAct_InitMapIcon def)
            {
                _def = def;
            }

            void IAuxiliary.SetEntity(IEntity entity)
            {
                _entity = (IModelEntity) entity;
            }

            /// <summary>
            /// Tick reads _reader, so the load must start here, before the first tick.
            /// </summary>
            void IAuxiliary.Enter()
            {
                _reader = AssetUtils.Load<GameObject>(_def.prefab, AssetLife.SceneLife);
            }

            void IAuxiliary.Exit()
            {
            }

            void ITicker.Tick(double now)
            {
                if (!_reader.isDone)
                {
                    return;
                }

                var o = _reader.asset;
                if (o)
                {
                    // Builds a single common-size style whose circular range has radius 9999.
                    var style = new MapStyle
                    {
                        prefab = o,
                        mapType = MapSize.Big | MapSize.Small,
                        range = new Range_Data
                        {
                            mode = RangeMode.Round,
                            radius = 9999,
                        },
                    };
                    var gen = new MapIconGen_Lua
                    {
                        styles = new[] { style },
                        luaFile = _def.lua,
                    };
                    _entity.mapGenerator = gen;

                    //强制刷新一次地图图标
                    MapManager.Remove(_entity);
                    MapManager.Add(_entity);
                }

                // Detaches whether or not the prefab loaded. After a failed load, the entity's
                // generator is left unchanged and the load is not retried.
                _entity.Detach(this);
            }
        }
    }
}
