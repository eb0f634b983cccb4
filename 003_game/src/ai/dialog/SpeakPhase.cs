/*
 * An enum with no named members, so every value is a cast integer.
 */
namespace game.ai.dialog
{
    public enum SpeakPhase
    {
    }
}
