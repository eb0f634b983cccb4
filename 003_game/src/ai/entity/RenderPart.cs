/*
 * Holds render slots keyed by hashed name, plus a separate main slot that the keyed entries do not
 * contain.
 */
using pure.database.kv;

namespace game.ai.entity
{
	public class RenderPart
	{
		private readonly HashMap<int, RenderSlot> _parts = new HashMap<int, RenderSlot>();

		public RenderSlot main { get; set; }

		public RenderSlot this[string key]
		{
			get => _parts[RenderCollection.StringToInt(key)];
			set => _parts[RenderCollection.StringToInt(key)] = value;
		}

		public RenderSlot this[int key]
		{
			get => _parts[key];
			set => _parts[key] = value;
		}

		public int Count => _parts.Count;

		/// <summary>
		/// Reads the entry at position idx in the map, giving both key and slot; valid positions
		/// run from 0 to Count - 1.
		/// </summary>
		public void Get(int idx, out int key, out RenderSlot val) { _parts.Get(idx, out key, out val); }

		public void Clear() { _parts.Clear(); }
	}
}
