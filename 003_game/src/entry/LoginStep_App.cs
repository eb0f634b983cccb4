/*
 * Supplies the app login flow as one sequence of the four LoginState steps, run in order.
 */
namespace game.entry
{
    public class LoginStep_App : IEntryLoginTaskSource
    {
        /// <summary>
        /// Returns the tree unstarted at indent + 1; the caller drives it through Execute.
        /// </summary>
        public GameTask GetTask(int indent)
        {
            var task = new GameTask_Sequence
            {
                indent = indent + 1,
                tasks = new GameTask[]
                {
                    new LoginState_Step0(),
                    new LoginState_Step1(),
                    new LoginState_Step2(),
                    new LoginState_Step3(),
                }
            };
            return task;
        }
    }
}
