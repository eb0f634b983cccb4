/*
 * Three action phases valued 0 to 2, with Normal as the default.
 */
namespace game.mono.data
{
    public enum ActionPhase
    {
        Normal,
        Accept,
        Rejfect,
    }
}
