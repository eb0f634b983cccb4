/*
 * Prepares shaders and Lua together. Shader init runs in parallel with a sequence that loads the
 * Lua files before initialising Lua. The child's progress is mirrored while it runs, and its error
 * and message are copied when it ends.
 */
using System.Collections;

namespace game.entry
{
    //
    // 检查shader，检查lua文件
    //
    class LoginState_Step0 : GameLoginTask
    {
        protected override IEnumerator Run()
        {
            GameTask task = new GameTask_Parallel
            {
                indent = indent + 1,
                tasks = new GameTask[]
                {
                    new LoginNode_InitShader(),
                    new GameTask_Sequence // 初始化Lua
                    {
                        tasks = new GameTask[]
                        {
                            new LoginNode_InitLuaFile(),
                            new LoginNode_InitLua()
                        }
                    }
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
