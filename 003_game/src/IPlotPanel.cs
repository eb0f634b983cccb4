/*
 * Plot panel contract implemented in Lua: show a plot by id with quick and process switches, or
 * hide it.
 */
using game;
using XLua;

namespace game
{
	namespace ai
	{
		namespace scenetree
		{
			[CSharpCallLua]
			public interface IPlotPanel
			{
				void show(int plotId, bool canQuick, bool canProcess);

				void hide();
			}
		}
	}
}
