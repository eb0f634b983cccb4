/*
 * Writes ten personality values to the host in one step and succeeds at once. Each value is put
 * into a fresh Lua table under its name and into the host's property collection under the id that
 * `PropertyData` gives for that name. The whole table is then sent to Lua as one batch for the
 * host's id and disposed.
 */
using pure.behavior;
using pure.database.tree;
using game.ai.entity;
using XLua;
using pure.database;
using pure.lua;

namespace game.ai.scenetree
{
	public sealed class SceneNpc_PeronalityProperty : SceneActBase
	{
		/// <summary>
		/// One key serves as both the Lua table key and the `PropertyData` lookup name, so each key
		/// must match a property entry name. The int fields widen to float on the way in.
		/// </summary>
		private static void set_value(string key, float val, LuaTable tb, IModelEntity e)
		{
			tb.Set(key, val);
			var entry = PropertyData.Find(key);
			e.propertyCollection.Set(entry.id, val);
		}

		public int firm = 500;
		public int voluntary = 500;
		public int justice = 500;
		public int guard = 500;
		public int alarm = 500;
		public int duty = 500;
		public int seekHelp = 500;
		public int help = 500;
		public int survival = 500;
		/// <summary>
		/// Has no initializer, so it starts at 0, while the others start at 500.
		/// </summary>
		public int honor;

		protected override void OnStart(SceneInput input, SceneOutput output)
		{
			var host = input.host;
			var table = LuaManager.NewTable();
			set_value("firm", firm, table, host);
			set_value("voluntary", voluntary, table, host);
			set_value("justice", justice, table, host);
			set_value("guard", guard, table, host);
			set_value("alarm", alarm, table, host);
			set_value("duty", duty, table, host);
			set_value("seekHelp", seekHelp, table, host);
			set_value("help", help, table, host);
			set_value("survival", survival, table, host);
			set_value("honor", honor, table, host);
			game.lua.BridgeCallLua.SetBatchProperties(input.host.id, table);
			// Disposed only after the batch call that takes the table.
			table.Dispose();
			GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
		}

		protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
		{
			return BehaviorStatus.Success;
		}
	}
}
