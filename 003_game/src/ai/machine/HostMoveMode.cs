namespace game.ai.machine
{
    /// <summary>
    /// 
    /// send message and update host's current fsm. 
    /// </summary>
    public enum HostMoveMode
    {
        /// <summary>
        /// Stop, 0, is the default mode; PushPath is 3 and GotoTarget is 4.
        /// </summary>
        Stop = 0,
        Push,
        Path,
        PushPath,
        GotoTarget
    }
}
