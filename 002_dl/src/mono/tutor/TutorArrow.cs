/*
 * Declares sealed TutorArrow, adding no members to its base TutorArrow_Dll.
 */
using game.tutor;

namespace mono.tutor
{
    public sealed class TutorArrow : TutorArrow_Dll
    {
    }
}
