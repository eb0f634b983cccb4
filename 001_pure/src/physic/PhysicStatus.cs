/*
 * Wraps PhysicMode flags in a struct that converts implicitly to and from PhysicMode and int, and
 * to short. Each bool property reads one flag, and its setter sets or clears only that bit while
 * keeping the others. Because this is a value type, a setter called on a copy leaves the original
 * unchanged.
 */
namespace pure.physic
{
	public struct PhysicStatus
	{
		private PhysicMode _mode;

		public static readonly PhysicStatus None = new PhysicStatus(PhysicMode.None);

		public static implicit operator PhysicMode(PhysicStatus v)
		{
			return v._mode;
		}

		public static implicit operator PhysicStatus(PhysicMode v)
		{
			return new PhysicStatus(v);
		}

		public static implicit operator short(PhysicStatus v)
		{
			return (short) v._mode;
		}

		public static implicit operator int(PhysicStatus v)
		{
			return (int) v._mode;
		}

		/// <summary>
		/// Casts any int straight to PhysicMode without checking it, so bits outside the named
		/// flags pass through.
		/// </summary>
		public static implicit operator PhysicStatus(int v)
		{
			return new PhysicStatus((PhysicMode) v);
		}

		public PhysicStatus(PhysicMode mode = PhysicMode.None)
		{
			_mode = mode;
		}

		public PhysicStatus(PhysicStatus v)
		{
			_mode = v._mode;
		}

		public bool useGravity
		{
			get => (_mode & PhysicMode.UseGravity) != 0;
			set
			{
				if (value)
					_mode |= PhysicMode.UseGravity;
				else
					_mode &= ~PhysicMode.UseGravity;
			}
		}

		public bool useGeometry
		{
			get => (_mode & PhysicMode.UseGeometry) != 0;
			set
			{
				if (value)
					_mode |= PhysicMode.UseGeometry;
				else
					_mode &= ~PhysicMode.UseGeometry;
			}
		}

		public bool useRvo
		{
			get => (_mode & PhysicMode.UseRvo) != 0;
			set
			{
				if (value)
					_mode |= PhysicMode.UseRvo;
				else
					_mode &= ~PhysicMode.UseRvo;
			}
		}

		public bool useCollide
		{
			get => (_mode & PhysicMode.UseCollide) != 0;
			set
			{
				if (value)
					_mode |= PhysicMode.UseCollide;
				else
					_mode &= ~PhysicMode.UseCollide;
			}
		}

		public override string ToString()
		{
			return $"physic: {_mode}";
		}
	}
}
