/*
 * Builds one ISelectableItem per data entry and index for its bound pane.
 */
namespace game.ui
{
	public interface IGridFactory
	{
		IDataPane pane { get; set; }

		ISelectableItem CreateInstance(object data, int index);

		void Dispose();
	}
}
