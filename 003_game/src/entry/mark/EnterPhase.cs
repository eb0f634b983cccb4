/*
 * Internal phase marks with explicit values that have gaps: 1, 6, 7 and 8.
 */
namespace game.entry.mark
{
    enum EnterPhase
    {
        Begin = 1,
        CreateRole = 6,
        SceneLoaded = 7,
        Exit = 8,
    }
}
