/*
 * Maps render part names, hashed to ints, onto RenderPart objects and creates them on first
 * access.
 */
using pure.database.kv;
using pure.utils.mathTools;

namespace game.ai.entity
{
	public class RenderCollection
	{
		private readonly HashMap<int, RenderPart> _map = new HashMap<int, RenderPart>();
		public UnityEngine.Vector3 renderPos = UnityEngine.Vector3.zero;
		
		public static int StringToInt(string val) => GUID.GetHashCode(val);

		private void set(int id, RenderPart val) => _map[id] = val;

		/// <summary>
		/// A lookup miss inserts an empty part, so reading through either indexer never returns a
		/// missing entry.
		/// </summary>
		private RenderPart get(int id)
		{
			if (!_map.TryGet(id, out var v))
			{
				v   = new RenderPart();
				_map[id] = v;
			}

			return v;
		}

		/// <summary>
		/// Only makes sure an entry exists; the part is not returned.
		/// </summary>
		public void Add(string name)
		{
			var id = StringToInt(name);
			var v  = get(id);
		}

		public RenderPart this[string key]
		{
			get => get(StringToInt(key));
			set => set(StringToInt(key), value);
		}

		public RenderPart this[int key]
		{
			get => get(key);
			set => set(key, value);
		}
	}
}
