/*
 * Lua item that also creates items and picks a prefab index for each entry.
 */
namespace game.ui
{
	public interface ILuaPaneFactory : ILuaItem
	{
		ILuaItem createItem(IDataPane pane, object data, int index);

		int pickPrefab(IDataPane pane, object data, int index);
	}
}
