/*
 * Runner contracts: an arrival check with a hook for a path destination, a destination calculation
 * keyed by the chase retry reason, and a debug GUI draw call.
 */
using UnityEngine;
using XLua;

namespace game
{
    namespace ai
    {
        namespace runner
        {
            public interface IArriveDeterminat
            {
                bool IsArrive();

                void PathDestiniy(Vector3 dst); //只有navemesh寻path才用到
            }

            public interface IDestinyCaculator
            {
                /// <summary>
                /// Takes a ChaseRetry reason, so the destination can be worked out differently at
                /// start, after the target moves, or after a block.
                /// </summary>
                Vector3 Caculate(ChaseRetry retry);
            }

            public interface ISceneDebugGUI
            {
                void Draw();
            }

        }
    }
}
