/*
 * Think behaviour when a tree is missing: stop, keep running, or run once, with explicit values 0
 * to 2.
 */
namespace game.ai.personality
{
    public enum ThinkMethod
    {
        StopIfNoTree = 0,
        RunningIfNotTree = 1,
        Once = 2
    }
}
