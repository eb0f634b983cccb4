/*
 * Declares sealed Dropable, adding no members to its base Dropable_Dll.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class Dropable : Dropable_Dll
    {
    }
}
