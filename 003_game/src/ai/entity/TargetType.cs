namespace game.ai.entity
{
    /// <summary>
    /// 根据目标类型选择目标优先级
    /// Current: 当前目标->跟随->消息
    /// Follow : 跟随->当前目标->消息
    /// Message: 消息->当前目标->跟随
    /// </summary>
    public enum TargetType
    {
        /// <summary>
        /// Current, 0, is the default. The priority chains in the summary cover the first three
        /// members.
        /// </summary>
        Current = 0, //主角当前目标
        Follow,      //跟随
        Message,     //消息
        HostFocus,   //宿主通过顶号指令给予的目标
        Executor,    //AiExcutor 目标
        LastAttack,
    }
}
