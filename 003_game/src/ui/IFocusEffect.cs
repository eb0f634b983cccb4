/*
 * Effect told true or false as its owner becomes selected or unselected.
 */
namespace game.ui
{
	public interface IFocusEffect
	{
		void OnSelect(bool val);
	}
}
