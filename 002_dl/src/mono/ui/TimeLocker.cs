/*
 * Sealed subclass of TimeLocker_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class TimeLocker : TimeLocker_Dll
    {
    }
}
