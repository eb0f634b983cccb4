/*
 * Declares sealed Scratch, Lighten and WeatherManager, each adding nothing to its _Dll base.
 */
using game.mono.fx;

namespace mono.fx
{
    public sealed class Scratch : Scratch_Dll
    {
    }

    public sealed class Lighten : Lighten_Dll
    {
    }

    public sealed class WeatherManager : WeatherManager_Dll
    {
    }
}
