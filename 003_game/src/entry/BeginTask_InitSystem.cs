/*
 * Runs the startup visuals and bindings. Showing the logo, binding wrappers and setting up the
 * screen run in parallel, and the logo is hidden only after all three finish. A failure inside the
 * tree is copied onto this task.
 */
using pure.assetdb;
using pure.native;
using pure.net;
using pure.utils.animation;
using pure.utils.json;
using System.Collections;
using UnityEngine;

namespace game.entry
{
    class BeginTask_InitSystem : GameTask
    {
        protected override IEnumerator Run()
        {
            // The sequence takes this task's indent + 1 and passes indent + 1 again to its
            // children, so the parallel group and HideLogo nest one level deeper.
            GameTask task = new GameTask_Sequence
            {
                indent = indent + 1,
                tasks = new GameTask[]
                {
                    new GameTask_Parallel
                    {
                        tasks = new GameTask[]
                        {
                            new BeginTask_ShowLogo(),
                            new BeginTask_BindWrap(),
                            new BeginTask_InitScreen(),
                        }
                    },
                    new BeginTask_HideLogo()
                }
            };
            var sq = (GameTask_Sequence)task;
            for (IEnumerator e = sq.Execute(); e.MoveNext();)
            {
                yield return null;
            }
            if (sq.error)
            {
                this.error = true;
                this.errmsg = sq.errmsg;
            }
        }
    }
}
