/*
 * Declares sealed TutorRegTab, adding no members to its base TutorRegTab_Dll.
 */
using game.tutor;

namespace mono.tutor
{
    public sealed class TutorRegTab : TutorRegTab_Dll
    {
    }
}
