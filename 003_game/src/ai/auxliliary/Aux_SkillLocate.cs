/*
 * Drives the aiming indicator for a skill that needs a ground location. Each tick reads the
 * entity's current locate action. When it changes, the old indicator is released and a new one is
 * loaded from its prefab over several ticks. Once loaded, the locate input moves the target point
 * within the skill's range and pushes it to the attack collection. A matching locate-end input
 * confirms the point. Abort clears the action and aborts the attack.
 */
using game.ai.client;
using pure.stateMachine;
using game.ai.entity;
using game.physic;
using pure.ticker;
using pure.utils.memory;
using pure.utils.debug;
using UnityEngine;
using System.Collections;
using game.ui;
using game.ai.scenetree;
using pure.assetdb;
namespace game.ai.auxliliary
{
	public class Aux_SkillLocate : IAuxInternalTick
    {
  
        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = entity as IModelEntity;
        }

        void IAuxiliary.Enter()
        {

        }

        void IAuxiliary.Exit()
        {
            release();
        }

        private void release()
        {
            if(_locater != null)
            {
                GameObjectPool.Back(_locater.gameObject);
            }
            _locater = null;
        }

        private void set_vo(Action_SkillLocate vo)
        {
            // The same action as before keeps the indicator and offset. A new one resets the
            // offset, releases the old indicator and notes the frame the action started in.
            if(_vo == vo) { return; }
            _vo = vo;
            _offset = Vector3.zero;
            release();
            _frame = _entity.time.frame;
            if (!_vo) { return; }
            // Loading continues over later ticks through the enumerator.
            _loading = this.read_locater();
        }

        void ITicker.Tick(double now)
        {
            // While the prefab is loading, the whole tick is skipped, including locate and end
            // handling.
            if (_loading != null && !_loading.MoveNext())
            {
                _loading = null;
            }
            if(_loading != null) { return; }
            set_vo(_entity.attackCollection.GetLocationInfo());
            try_locate();
            try_end();
        }

        private void try_end()
        {
            if (!_vo) { return; }
            // A locate end in the same frame the action was set is ignored, so an input from that
            // frame cannot confirm the new action at once.
            if(_entity.time.frame - _frame == 0) { return; }
            OperationVO op;
            if (_entity.operation.TryGet(OperationCode.LocateEnd, out op)  && releasable(op))
            {
                var position = _entity.position;
                var offset = op.world - position;
                // The confirmed point is clamped to range.y. An entity at the origin with the
                // input at (0, 0, 10) and range.y 6 confirms (0, 0, 6).
                position += Vector3.ClampMagnitude(offset, _vo.range.y);
                _entity.attackCollection.SetLocationInfo(_vo, position, true);
            }
        }

        public void Abort()
        {
            if (!_vo) { return; }
            _vo.Clear();
            _entity.attackCollection.Abort();
        }

        private bool releasable(OperationVO info)
        {
            // Only an end input from the skill's own slot confirms; input from other slots is
            // ignored.
            return info.slot == _vo.slot;
        }


        private void try_locate()
        {
            if (!_vo) { return; }
            var max = _vo.range.y;
            OperationVO vo;
            var has = _entity.operation.TryGet(OperationCode.Locate, out vo);
            var position = _entity.position;
            // Without a locate input this tick, the previous offset is kept, so the target point
            // follows the entity at the last aimed offset.
            if (has)
            {
                var toVector = vo.world - position;
                _offset = Vector3.ClampMagnitude(toVector, max);
            }
            var target = position + _offset;
            // false marks the location as provisional; try_end passes true on confirmation.
            _entity.attackCollection.SetLocationInfo(_vo, target, false);
            if (_locater != null)
            {
                // The indicator is drawn from the entity to the target, with the collection's
                // aborting state.
                _locater.SetPosition(position, target, _entity.attackCollection.aborting);
            }

        }

        private IEnumerator read_locater()
        {
            PrefabLoader loader = new PrefabLoader();
            var ie = loader.Read(_vo.prefab, AssetLife.SceneLife);
            while (ie.MoveNext()) { yield return null; }
           
            var prefab = loader.prefab;
            if (prefab)
            {
              // The instance comes from the pool and goes back to it in release.
              var  obj = GameObjectPool.Get(prefab, LifeMode.LongLife);
                GameObjectUtils.SetActive(obj, true);
                var play = obj.GetComponent<pure.scene.asset.FxBulletPrefab_Dll>();
                if (play)
                {
                    play.Play();
                }
                _locater = obj.GetComponent<ISkillLocateIndicator>();
                // A prefab without its own indicator component gets the built-in one added, so
                // _locater is set whenever the prefab loaded.
                if (_locater == null)
                {
                    _locater = obj.AddComponent<InternalSkillLocalte>();
                }
                _locater.Reset();
            }
            else
            {
                GlobalLogger.Error("skill " + _vo.skillId + " locate prefab fial " + _vo.prefab + " lost");
            }
        }

       

        private Action_SkillLocate _vo;

        private IModelEntity _entity;
        private ISkillLocateIndicator _locater;
        private Vector3 _offset;
        private long _frame;
        private IEnumerator _loading;
    }
}
