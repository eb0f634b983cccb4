/*
 * Draws scratch trails that follow the entity, one pooled Scratch_Dll instance per prefab. Add
 * hands out a shared reference-counted slot per prefab. Each Tick feeds the entity's position and
 * orientation into every slot that still has users. A slot with no users, an empty trail or a
 * destroyed component is stopped and removed. Exit stops and drops them all.
 */
using game.manager;
using game.mono.fx;
using pure.assetdb;
using pure.stateMachine;
using pure.ticker;
using pure.utils.memory;
using System.Collections.Generic;
using UnityEngine;

namespace game.ai.entity.foot
{
    public class Aux_ScratchRenderer:IAuxInternalTick
    {
        class foot_slot : IRefCounter
        {
            Scratch_Dll _foot;
            int _usage;
            internal GameObject prefab { get; }
            internal foot_slot(GameObject go)
            {
                prefab = go;
                // Created and started as soon as the slot exists, under the scene root with its
                // world position kept, so the trail stays in place while the entity moves.
                var instance = GameObjectPool.Get(go, LifeMode.SceneLife);
                instance.transform.SetParent(SceneCenter.rootTransform, true);
                GameObjectUtils.SetActive(instance, true);
                _foot = instance.GetComponent<Scratch_Dll>();
                _foot.running = true;
            }
            internal bool MoveNext(double now,IModelEntity self)
            {
                if(!_foot)
                {
                    return false;
                }
                // Once the count falls to zero the trail is stopped, so this returns false and the
                // slot is removed on this tick.
                if(_usage==0)
                {
                    _foot.running = false;
                }
                else
                {
                    _foot.AddPoint(now, self.position, self.orientation);
                }
                // Continues only while the trail runs and holds points.
                return _foot.running && !_foot.Empty();
            }

            internal void Stop()
            {
                if (_foot)
                {
                    _foot.running = false;
                }
                _foot = null;
            }

            void IRefCounter.Use()
            {
                _usage++;
            }

            void IRefCounter.Release()
            {
                _usage--;
            }
        }

        List<foot_slot> _slots = new List<foot_slot>();
        IModelEntity _entity;

        /// <summary>
        /// A prefab already registered returns its existing slot. A new slot has no users and is
        /// removed on the next Tick unless Use is called before it.
        /// </summary>
        public IRefCounter Add(GameObject prefab)
        {
            for (int i = 0; i < _slots.Count; i++)
            {
                if (_slots[i].prefab == prefab)
                {
                    return _slots[i];
                }
            }
            var val = new foot_slot(prefab);
            _slots.Add(val);
            return val; 
        }
        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = entity as IModelEntity;
        }
        void IAuxiliary.Enter()
        {
        }

        void IAuxiliary.Exit()
        {
            foreach(var v in _slots)
            {
                v.Stop();
            }
            _slots.Clear();
        }
        void ITicker.Tick(double now)
        {
            // Backwards iteration keeps indices valid while ended slots are removed.
            for (int i = _slots.Count - 1; i >= 0; i--)
            {
                if (!_slots[i].MoveNext(now, _entity))
                {
                    _slots[i].Stop();
                    _slots.RemoveAt(i);
                }
            }
        }
    }
}
