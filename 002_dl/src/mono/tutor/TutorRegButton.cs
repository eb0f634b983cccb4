/*
 * Declares sealed TutorRegButton, adding no members to its base TutorRegButton_Dll.
 */
using game.tutor;

namespace mono.tutor
{
    public sealed class TutorRegButton : TutorRegButton_Dll
    {
    }
}
