/*
 * Two orders, where Sequence is 0 and Random is 1.
 */
namespace game.ai.scenetree
{
    public enum SpeakOrder
    {
        Sequence,
        Random,
    }
}
