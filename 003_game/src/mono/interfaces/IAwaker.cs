/*
 * Callback contract for objects told when a scene starts.
 */
namespace game.mono.interfaces
{
    public interface IAwaker
    {
        void OnSceneStart();
    }
}
