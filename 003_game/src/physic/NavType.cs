/*
 * Two navigation kinds: static or dynamic.
 */
namespace game.physic
{
    public enum NavType
    {
        Static,
        Dynamic,
    }
}
