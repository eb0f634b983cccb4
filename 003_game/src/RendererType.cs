/*
 * Renderer kind: Simple, the zero default, or Complex.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            public enum RendererType
            {
                Simple,
                Complex
            }
        }
    }
}
