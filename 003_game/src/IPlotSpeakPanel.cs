/*
 * Extends the plot panel with a talk call that takes a Lua table, and a getter for the panel name.
 */
using XLua;

namespace game
{
    namespace ai
    {
        namespace scenetree
        {
            [CSharpCallLua]
            public interface IPlotSpeakPanel : IPlotPanel
            {
                void talk(LuaTable tb);
                string getPanel();
            }
        }
    }
}
