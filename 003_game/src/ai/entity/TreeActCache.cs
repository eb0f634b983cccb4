/*
 * Holds a position and a scene act runner; Exit exits the runner if one is set and then clears it.
 */
using game.ai.scenetree;
using UnityEngine;

namespace game.ai.entity
{
    internal class TreeActCache
    {
        internal Vector3 position;
        internal SceneActRunner_Normal runner;

        internal void Exit()
        {
            if (runner != null)
            {
                runner.Exit();
            }

            runner = null;
        }
    }
}
