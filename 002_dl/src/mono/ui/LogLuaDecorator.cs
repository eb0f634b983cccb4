/*
 * Sealed subclass of LogLuaDecorator_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class LogLuaDecorator : LogLuaDecorator_Dll
    {
    }
}
