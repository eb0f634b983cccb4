/*
 * Data that supplies its own label text through GetLabel.
 */
namespace game.ui
{
	public interface ILabelData
	{
		string GetLabel();
	}
}
