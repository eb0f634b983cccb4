/*
 * Kind of value a shader property holds: a colour, a float or a bool, with Color as the default.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            
            public enum ShaderPropertyType
            {
                Color,
                Float,
                Bool
            }
        }
    }
}
