/*
 * Write-only target property: callers can assign an object but never read it back.
 */
namespace game.ui
{
	public interface IAutoPosition
	{
		object target { set; }
	}
}
