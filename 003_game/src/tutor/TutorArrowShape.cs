/*
 * Two tutorial arrow shapes: Round is 0 and Rect is 1.
 */
namespace game.tutor
{
	public enum TutorArrowShape
	{
		Round,
		Rect
	}
}
