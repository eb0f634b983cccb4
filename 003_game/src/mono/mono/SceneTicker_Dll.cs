/*
 * A SimpleTicker_Dll limited to one per GameObject, found by TickableMono among its parents.
 */
using pure.scene;
using pure.ticker;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.mono
{
    [DisallowMultipleComponent]
    public abstract class SceneTicker_Dll : SimpleTicker_Dll
    {
    }
}
