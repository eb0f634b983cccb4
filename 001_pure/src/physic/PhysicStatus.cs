namespace pure.physic
{
    public struct PhysicStatus
    {
        private PhysicMode _mode;

        public static readonly PhysicStatus None = default;

        public PhysicStatus(PhysicStatus v)
        {
            _mode = v._mode;
        }

        public bool useGravity { get => has(PhysicMode.UseGravity); set => set(PhysicMode.UseGravity, value); }
        public bool useGeometry { get => has(PhysicMode.UseGeometry); set => set(PhysicMode.UseGeometry, value); }
        public bool useCollide { get => has(PhysicMode.UseCollide); set => set(PhysicMode.UseCollide, value); }
        public bool useRvo { get => has(PhysicMode.UseRvo); set => set(PhysicMode.UseRvo, value); }

        private bool has(PhysicMode m)
        {
            return (_mode & m) != 0;
        }

        private void set(PhysicMode m, bool on)
        {
            _mode = on ? _mode | m : _mode & ~m;
        }

        public static implicit operator PhysicStatus(PhysicMode m) => new PhysicStatus { _mode = m };
        public static implicit operator PhysicStatus(int v) => new PhysicStatus { _mode = (PhysicMode)v };
        public static explicit operator PhysicMode(PhysicStatus s) => s._mode;
        public static explicit operator int(PhysicStatus s) => (int)s._mode;
        public static bool operator ==(PhysicStatus a, PhysicStatus b) => a._mode == b._mode;
        public static bool operator !=(PhysicStatus a, PhysicStatus b) => a._mode != b._mode;
    }
}
