namespace game
{
    namespace ai
    {
        namespace personality
        {
            public enum ThinkPhase
            {
                /// <summary>
                /// Idle, 0, is the default; PerAttack is 5.
                /// </summary>
                Idle = 0, //空闲
                Flee, //逃跑
                ReceiveAlarm, //听到警报所
                ReceiveHelp, //听到求救
                Health, //血不够 一般\多过跑 少过逃
                PerAttack, //玩家出现进入警戒 进入战斗状态前偷袭  
            }
        }
    }
}
