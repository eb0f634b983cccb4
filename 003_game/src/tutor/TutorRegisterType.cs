/*
 * Three registration kinds for tutorial targets, numbered 0 to 2.
 */
namespace game.tutor
{
	public enum TutorRegisterType
	{
		Button,
		Tab,
		Pane
	}
}
