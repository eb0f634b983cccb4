/*
 * Fire mode: Normal at zero, or Combo.
 */
namespace game.ai.machine.vo
{
    public enum FireMode
    {
        Normal,
        Combo,
    }
}
