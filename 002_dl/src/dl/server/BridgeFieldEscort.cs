using game.ai.entity;
using game.mono.mono;
using pure.lua;
using UnityEngine;
using XLua;

namespace dl.server
{
    /// <summary>
    /// Escort field of the scene: its route points, and the player's own cart set from Lua.
    /// </summary>
    [LuaCallCSharp]
    [LuaNameSpace]
    public class BridgeFieldEscort : MonoBehaviour
    {
        public static BridgeFieldEscort instance { get; private set; }

        public PathWayPoint_Dll[] points;

        public IModelEntity myCart;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}
