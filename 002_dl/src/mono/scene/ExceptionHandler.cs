/*
 * Declares sealed ExceptionHandler, adding no members to its base ExceptionHandler_Dll.
 */
using pure.scene;

namespace mono.scene
{
    public sealed class ExceptionHandler : ExceptionHandler_Dll
    {
    }
}
