/*
 * Holds the attack that is running (current) and one queued attack (next), and decides whether a
 * newly added attack replaces the queued one. TryGet promotes next to current. Alongside this it
 * keeps the skill-locate info for the queued attack and a Lua callback that is run once location
 * picking finishes, which may mark next ready or discard it. It also stores a last combo time per
 * key.
 */
using System;
using game.ai.client;
using game.ai.machine.vo;
using pure.database.kv;
using UnityEngine;
using XLua;

namespace game.ai.entity
{
    public class AttackVOCollection
    {
        public AttackVO current
        {
            get;
            private set;
        }
        public AttackVO next
        {
            get;
            private set;
        }

        /// <summary>
        /// Counter that rises each time an attack is queued by breaking a ready current or by
        /// Force.
        /// </summary>
        public int breakFrame
        {
            get;
            private set;
        }
        private readonly HashMap<int, double> _prevcombotime = new HashMap<int, double>();

        private Action_SkillLocate _info;
        private LuaFunction _cb;

        public bool locked
        {
            get; private set;
        }

        public bool uilocating { get; set; }

        public bool aborting { get; set; }

        public bool stopCameraLock { get; set; }

        /// <summary>
        /// Ignored while locked. A queued attack that is not ready is discarded first. The new one
        /// is then queued when no ready attack is running, when it can break the running one, or
        /// when it is a combo that does not rank below the queued one. In any other case the queue
        /// keeps whatever is left in it.
        /// </summary>
        public void Add(AttackVO vo)
        {
            if (locked)
            {
                return;
            }
            if (next != null && !next.ready)
            {
                kill_next();
            }

            if (current == null || !current.ready)
            {
                next = vo;
            }
            else if (vo.source.canBreak(current.source) > 0)//可以打断前摇
            {
                next = vo;
                breakFrame++;//用作检查打断，强制执行
            }
            else if (vo.fireMode == FireMode.Combo)
            {
                if (next != null && vo.source.canBreak(next.source) < 0)
                {
                    return;
                }
                next = vo;
            }

            if (next != null)
            {
                // Copies the queued attack's locate data into _info.
                next.Fetch(ref _info);
            }
        }

        public void Remove(long uuid)
        {
            //仅当current为自己时才清空
            if (current != null && current.uuid == uuid)
            {
                // Marks the attack done before dropping it, unlike kill_next, which only forgets
                // it.
                current.done = true;
                current = null;
            }

            if (next != null && next.uuid == uuid)
            {
                next.done = true;
                next = null;
                _info.Clear();
            }
        }

        /// <summary>
        /// Finishes location picking with a zero position; when aborting is set, this discards the
        /// queued attack.
        /// </summary>
        public void Abort()
        {
            SetLocationInfo(_info, Vector3.zero, true);
        }

        public void SetLocateAction(Action_SkillLocate a, LuaFunction cb)
        {
            // When the locate action evaluates to false, any callback passed in is dropped.
            if (!a)
            {
                cb = null;
            }
            _info = a;
            _cb = cb;
        }

        /// <summary>
        /// Applies a picked position to the queued attack only when its skill id matches info. When
        /// done and aborting are both set, the position is forced to zero, the attack is discarded
        /// and aborting is reset. Otherwise the attack is switched to an assigned position and, on
        /// done, marked ready. The callback runs once on done and is then cleared.
        /// </summary>
        public void SetLocationInfo(Action_SkillLocate info, Vector3 pos, bool done)
        {
            if (aborting && done)
            {
                pos = Vector3.zero;
            }

            if (next != null && next.skillId == info.skillId)
            {
                next.position = pos;
                if (done && aborting)
                {
                    kill_next();
                    aborting = false;
                }
                else
                {
                    next.type = FireLocation.AssignPosition;
                    if (done)
                    {
                        next.MarkReady();
                        aborting = false;
                    }
                }
            }

            if (done && _cb != null)
            {
                _cb.Action(info, pos);
                _cb = null;
            }

            if(done)
                _info.Clear();
        }

        public Action_SkillLocate GetLocationInfo()
        {
            return _info;
        }

        /// <summary>
        /// Queues vo without checking the lock, readiness or break rules.
        /// </summary>
        public void Force(AttackVO vo)
        {
            next = vo;
            breakFrame++;
        }

        private void kill_next()
        {
            next = null;
            _info.Clear();
            _cb = null;
        }

        /// <summary>
        /// Unlocks and promotes next to current even when next is null, in which case current
        /// becomes null too. The previous current is linked as prev of the promoted attack.
        /// </summary>
        public bool TryGet(out AttackVO vo)
        {
            locked = false;
            var p = current;
            vo = next;
            current = next;
            kill_next();
            if (vo != null)
            {
                vo.prev = p;
            }
            return vo != null;
        }

        /// <summary>
        /// Locking also discards the queued attack, and Add ignores new ones until Unlock, Clear or
        /// TryGet.
        /// </summary>
        public void Lock()
        {
            locked = true;
            kill_next();
        }

        public void Unlock()
        {
            locked = false;
            stopCameraLock = false;
        }

        public void DeleteCurrent()
        {
            current = null;
            stopCameraLock = false;
        }

        public void Clear()
        {
            locked = false;
            current = null;
            aborting = false;
            kill_next();
            stopCameraLock = false;
        }

        /// <summary>
        /// Last combo time for the given key, as stored by SetComboTime.
        /// </summary>
        public bool TryGetComboTime(int key, out double time)
        {
            return _prevcombotime.TryGet(key, out time);
        }

        public void SetComboTime(int key, double now)
        {
            _prevcombotime[key] = now;
        }
    }
}
