/*
 * Callback implemented in Lua that C# calls when a skill completes.
 */
using XLua;

namespace game.ui
{
	[CSharpCallLua]
	public interface ISpaceSkillListener
	{
		void onComplete();
	}
}
