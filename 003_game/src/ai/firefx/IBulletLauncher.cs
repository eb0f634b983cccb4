/*
 * Marks bullet launchers as an IRotatable with no members of their own.
 */
using game.ai.entity;

namespace game.ai.firefx
{
    public interface IBulletLauncher : IRotatable
    {
    }
}
