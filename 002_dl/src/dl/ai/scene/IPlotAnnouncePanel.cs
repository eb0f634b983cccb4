/*
 * Declares a panel contract: getPanel returns a string, show takes text, hide.
 */
namespace dl.ai.scene
{
    public interface IPlotAnnouncePanel
    {
        string getPanel();

        void show(string str);

        void hide();
    }
}
