/*
 * Chooses and runs an entity's think tree for a given phase. Tick gathers pending messages from
 * MessageManager into _infos while the entity is in a live mode. Think runs at most once every 0.3
 * to 0.5 seconds, passing those messages with the entity and time to the chosen tree, then
 * clearing them. A buff tree registered for the phase takes precedence over the base SourceThink
 * set through Set or Change. The phase table and message list are accessed under the _root lock.
 */
using System.Collections.Generic;
using game.ai.personality;
using game.ai.personality.actions;
using game.ai.personality.message;
using game.ai.personality.task;
using game.manager;
using game.mono.data;
using pure.database;
using pure.stateMachine;
using pure.ticker;
using UnityEngine;

namespace game.ai.entity
{
    public class ThinkCollection : IAuxInternalTick
    {
        private readonly Dictionary<ThinkPhase, SourceThink> _hash = new Dictionary<ThinkPhase, SourceThink>();

        public void Set(SourceThink[] list)
        {
            lock (_root)
            {
                // A null or empty list just empties the table.
                if (list == null || list.Length == 0)
                {
                    _hash?.Clear();
                    return;
                }

                _hash.Clear();
                // Entries whose Unity source is missing are skipped; two entries with the same
                // mode make Dictionary.Add throw.
                for (var i = 0; i < list.Length; i++)
                    if (list[i].source)
                        _hash.Add(list[i].mode, list[i]);
            }
        }

        public void Change(ThinkPhase phase, Component data)
        {
            lock (_root)
            {
                if (_hash == null) return;
                // An existing phase keeps its SourceThink and only swaps the source component.
                if (_hash.TryGetValue(phase, out var mode))
                {
                    mode.ResetSource(data);
                }
                else
                {
                    mode = new SourceThink
                    {
                        mode = phase,
                        source = data
                    };
                    _hash.Add(phase, mode);
                }
            }
        }

        public bool Contains(ThinkPhase phase)
        {
            lock (_root)
                return _hash != null && _hash.ContainsKey(phase);
        }

        public void Reset()
        {
            // Zero lets the next Think run without waiting.
            _thinkTime = 0;
        }

        private double _thinkTime;
        private IModelEntity _entity;

        public void Add(auxliliary.AuxBuff_ThinkTree aux)
        {
            _buffs.Add(aux);
        }

        public bool Remove(auxliliary.AuxBuff_ThinkTree aux)
        {
            return _buffs.Remove(aux);
        }

        public NpcTask Think(ThinkPhase phase, double now)
        {
            lock (_root)
            {
                if (now < _thinkTime) return null;
                // The next time is set before a thinker is looked up, so a phase with no tree also
                // waits; e.g. nextRandom 0.5 gives a 0.4 second gap.
                _thinkTime = now + Mathf.Lerp(0.3f, 0.5f, _entity.nextRandom);
                if (!get_thinker(phase, out var list))
                    return null;

                try
                {
                    var vo = new ThinkVO
                    {
                        self = _entity,
                        now = now,
                        messages = _infos
                    };
                    return list.Update(ref vo);
                }
                finally
                {
                    // Messages are consumed by a single think, even when Update throws.
                    _infos.Clear();
                }
            }
        }

        private bool get_thinker(ThinkPhase phase, out PersonalityRoot val)
        {
            val = null;
            // Buffs are scanned in insertion order, and the first with a matching phase wins.
            for (var i = 0; i < _buffs.Count; i++)
            {
                if (phase == _buffs[i].phase)
                {
                    val = _buffs[i].tree;
                    return true;
                }
            }


            if (_hash != null && _hash.TryGetValue(phase, out var mode))
            {
                val = mode.root;
                return true;
            }

            return false;
        }

        public void Tick(double now)
        {
            lock (_root)
            {
                // Without base sources no messages are gathered, even when buff trees exist.
                if (_hash == null || _hash.Count == 0) return;
                if (_entity.mode == ActionMode.Dead || _entity.mode == ActionMode.Back ||
                    _entity.mode == ActionMode.InActivate)
                {
                    // Messages are discarded while the entity is in Dead, Back or InActivate mode.
                    _infos.Clear();
                    return;
                }

                MessageManager.PushAllTo(_infos);
            }
        }

        private readonly List<auxliliary.AuxBuff_ThinkTree> _buffs = new List<auxliliary.AuxBuff_ThinkTree>();
        private readonly object _root = new object();
        private readonly SimpleList<MessageEvent> _infos = new SimpleList<MessageEvent>();

        public void SetEntity(IEntity entity)
        {
            _entity = (IModelEntity) entity;
        }

        public void Enter()
        {
        }

        public void Exit()
        {
        }
    }
}
