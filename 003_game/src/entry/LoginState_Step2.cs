/*
 * Initialises game data once Lua has started. StartLua, InitLangApp and InitData run in order,
 * then four app initialisers run in parallel, then style and mediator setup run in parallel. Each
 * group starts only after the previous one has finished, and the first error stops the rest and is
 * copied onto this step.
 */
using System.Collections;

namespace game.entry
{
    //
    // 初始化各数据
    //
    class LoginState_Step2 : GameLoginTask
    {
        protected override IEnumerator Run()
        {
            GameTask task = new GameTask_Sequence
            {
                indent = indent + 1,
                tasks = new GameTask[]
                {
                    new LoginNode_StartLua(),
                    new LoginNode_InitLangApp(),
                    new LoginNode_InitData(),
                    new GameTask_Parallel
                    {
                        tasks = new GameTask[]
                        {
                            new LoginNode_InitTreeApp(),
                            new LoginNode_InitMachineApp(),
                            new LoginNode_InitConfigDataApp(),
                            new LoginNode_InitSensitiveApp(),
                        }
                    },
                    new GameTask_Parallel
                    {
                        tasks = new GameTask[]
                        {
                            new LoginNode_InitStyle(),
                            new LoginNode_InitMediatorApp(),
                        }
                    },
                }
            };
            for (IEnumerator e = task.Execute(); e.MoveNext();)
            {
                this.progress = task.progress;
                yield return null;
            }
            this.errmsg = task.errmsg;
            this.error = task.error;
            this.isDone = true;
        }
    }
}
