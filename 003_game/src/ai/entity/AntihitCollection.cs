/*
 * Computes a value as a base plus timed additive entries, each tagged with an id and an expiry
 * time. Both Get and Temp first drop every entry whose expiry has been reached on the entity's
 * clock and then add up the rest; Get includes the base and Temp does not.
 */
using System.Collections.Generic;
using game.physic;
using pure.database;
using pure.stateMachine;

namespace game.ai.entity
{
    public class AntihitCollection
    {
        /// <summary>
        /// One timed contribution: the id that added it, the amount, and the entity time at which
        /// it stops counting.
        /// </summary>
        private struct vo
        {
            internal long aid;
            internal float value;
            internal double due;

            internal vo(long id, float v, double d)
            {
                aid = id;
                value = v;
                due = d;
            }
        }

        private readonly List<vo> _list = new List<vo>();
        private float _base;
        private readonly IModelEntity _entity;

        public AntihitCollection(IModelEntity e)
        {
            _entity = e;
        }

        /// <summary>
        /// Entries with the same id are not merged, so they stack, and Remove later drops all of
        /// them.
        /// </summary>
        public void Add(long id, float val, double due)
        {
            var v = new vo(id, val, due);
            _list.Add(v);
        }

        private struct by_time : ArrayUtils.ICheck<vo>
        {
            internal double now;

            public bool Check(vo v)
            {
                // An entry is already expired at its exact due time: with due = 10.0 and now =
                // 10.0 it is removed.
                return now >= v.due;
            }
        }

        private struct by_id : ArrayUtils.ICheck<vo>
        {
            internal long id;
            public bool Check(vo v)
            {
                return v.aid == id;
            }
        }

        /// <summary>
        /// For example, a base of 1 with live entries 0.2 and 0.3 gives 1.5; Temp would give 0.5
        /// for the same entries.
        /// </summary>
        public float Get()
        {
            var dt = new by_time
            {
                now = _entity.time.time
            };
            _list.RemoveOn(dt);

            var val = _base;
            for (int i = 0; i < _list.Count; i++)
            {
                val += _list[i].value;
            }

            return val;
        }

        public float Temp()
        {
            var dt = new by_time
            {
                now = _entity.time.time
            };
            _list.RemoveOn(dt);

            var val = 0f;
            for (int i = 0; i < _list.Count; i++)
            {
                val += _list[i].value;
            }

            return val;
        }


        public void SetBase(float val)
        {
            _base = val;
        }

        /// <summary>
        /// Removes every entry carrying the given id.
        /// </summary>
        public void Remove(long aid)
        {
            if (_list.Count == 0)
            {
                return;
            }
            var d = new by_id
            {
                id = aid
            };
            _list.RemoveOn(d);
        }
    }
}
