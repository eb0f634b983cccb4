/*
 * CpxInput bundles what one running step sees: the entity, the runtime controller, machine and
 * state, its behavior-tree work data and the current time, with parameters and blackboard reached
 * through the controller. CpxOutput carries a priority back, and RpxContext and RpxZero are
 * BTContext subtypes that add nothing.
 */
using System.Collections.Generic;
using pure.behavior;

namespace pure.stateMachine.machine
{
    public sealed class CpxInput
    {
        public BtWorkData workData;
        public IComplexEntity entity;
        public RpxController control;
        public RpxMachine machine;
        public RpxState state;
        public double now;

        public T GetEntity<T>()
        {
            // Returns default when the entity is null or not a T, so the call never throws a cast
            // error.
            return entity is T t ? t : default(T);
        }

        public RpxParameter GetParam()
        {
            return control.GetParam();
        }

        public Blackboard blackboard => control.blackboard;
    }

    public sealed class CpxOutput
    {
        public int priority;
    }

    public abstract class RpxContext : BTContext
    {
    }

    public sealed class RpxZero : RpxContext
    {
    }

    // Values of any type keyed by a long; a read of the wrong type counts as missing.
    public sealed class Blackboard
    {
        private readonly Dictionary<long, object> _values = new Dictionary<long, object>();

        public void Set<T>(long key, T value)
        {
            // Assignment overwrites any value already under the key, whatever its type.
            _values[key] = value;
        }

        public T Get<T>(long key)
        {
            // The result is ignored, so a missing key and a value of another type both give
            // default(T).
            TryGet(key, out T value);
            return value;
        }

        public bool TryGet<T>(long key, out T value)
        {
            // A stored null never matches the type test, so it also reads as missing.
            if (_values.TryGetValue(key, out var v) && v is T t)
            {
                value = t;
                return true;
            }
            value = default(T);
            return false;
        }

        public void Remove(long key)
        {
            _values.Remove(key);
        }

        public void Clear()
        {
            _values.Clear();
        }
    }
}
