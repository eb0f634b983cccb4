/*
 * Sealed subclass of LogSetting_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class LogSetting : LogSetting_Dll
    {
    }
}
