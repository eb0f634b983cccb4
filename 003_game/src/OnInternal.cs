/*
 * Delegate signatures that Lua functions implement for the internal phases of an auxiliary state:
 * a plain phase step, a step that runs once a model GameObject exists, and per-frame updates given
 * a time value, with or without a transform. Each returns bool, and CSharpCallLua lets XLua build
 * the bridge from a Lua function.
 */
using XLua;

namespace game
{
    namespace ai
    {
        namespace entity
        {
            /// <summary>
            /// 内置阶段执行
            /// </summary>
            [CSharpCallLua]
            public delegate bool OnInternalAction(pure.stateMachine.IAuxiliary self);

            /// <summary>
            /// 内置Model创建函数
            /// </summary>
            [CSharpCallLua]
            public delegate bool OnInternalModelAction(pure.stateMachine.IAuxiliary self, UnityEngine.GameObject m);

            [CSharpCallLua]
            public delegate bool OnInternalModelUpdate(pure.stateMachine.IAuxiliary self, UnityEngine.Transform m,
                double now);

            /// <summary>
            /// 内置阶段刷新函数
            /// </summary>
            [CSharpCallLua]
            public delegate bool OnInternalUpdate(pure.stateMachine.IAuxiliary self, double now);
        }
    }
}
