/*
 * Data that supplies an image name as a string.
 */
namespace game.ui
{
	public interface IImageData
	{
		string GetImage();
	}
}
