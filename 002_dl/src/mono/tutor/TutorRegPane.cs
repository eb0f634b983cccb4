/*
 * Declares sealed TutorRegPane, adding no members to its base TutorRegPane_Dll.
 */
using game.tutor;

namespace mono.tutor
{
    public sealed class TutorRegPane : TutorRegPane_Dll
    {
    }
}
