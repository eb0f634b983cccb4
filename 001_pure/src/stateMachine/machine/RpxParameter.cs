/*
 * Named numeric parameters for a controller, keyed by name hash and all stored as float. Set loads
 * each parameter's default from the CpxController. Ints, bools and triggers are converted to and
 * from float, and an unknown name reads as 0.
 */
using pure.database.kv;

namespace pure.stateMachine.machine
{
    public class RpxParameter
    {
        private HashMap<int, float> _hash = new HashMap<int, float>();
        private CpxParameter[] _paramters;
        private CpxController _cpx;

        public void Set(CpxController cpx)
        {
            this._cpx = cpx;
            this._paramters = cpx.parameters;
            _hash.Clear();
            for (int i = 0; i < _paramters.Length; i++)
            {
                var p = _paramters[i];
                _hash[p.nameHash] = p.defaultValue;
            }
        }

        public void SetInt(int name, int value)
        {
            set_value(name, value);
        }

        public int GetInt(int name)
        {
            // The cast truncates, so a stored 1.7 reads as 1; ints above 2^24 are not stored
            // exactly in a float.
            return (int)get_value(name);
        }

        public void SetFloat(int name, float value)
        {
            set_value(name, value);
        }

        public float GetFloat(int name)
        {
            return get_value(name);
        }

        public void SetBool(int name, bool value)
        {
            var val = value ? 1 : 0;
            set_value(name, val);
        }

        public bool GetBool(int name)
        {
            var b = (int)get_value(name);
            // Only exactly 1 counts as true, so a value such as 0.5 or 2 reads as false.
            return b == 1;
        }

        public void SetTrigger(int name)
        {
            // A trigger is a counter: each call adds one to the current value, so from a default
            // of 0, two calls leave 2 until Reset.
            var val = (int)get_value(name);
            set_value(name, ++val);
        }

        public int GetTrigger(int name)
        {
            return (int)get_value(name);
        }

        private void set_value(int name, float value)
        {
            _hash[name] = value;
        }

        private float get_value(int name)
        {
            if (!_hash.TryGet(name, out float value))
                return 0;
            return value;
        }

        public void Reset()
        {
            // Restores every parameter of the last Set to its default; Set must have been called
            // at least once.
            for (int i = 0; i < _paramters.Length; i++)
            {
                var p = _paramters[i];
                _hash[p.nameHash] = p.defaultValue;
            }
        }

        public void Reset(int name)
        {
            if (_cpx == null) return;
            var prm = _cpx.TryGet(name, out var p);
            if (prm)
            {
                _hash[name] = p.defaultValue;
            }
        }

        public void Add(RpxParameter rhs)
        {
            // Copies every entry of rhs over this set, overwriting equal keys and keeping keys
            // that rhs lacks.
            for (int i = 0; i < rhs._hash.Count; i++)
            {
                rhs._hash.Get(i, out var k, out var v);
                _hash[k] = v;
            }
        }

        public void Clear()
        {
            _hash.Clear();
            _cpx = null;
        }
    }
}
