namespace game.ai.machine
{
    // Values written to AIMachineParameter.MOVE_MODE, the same numbers HostAct_IO writes.
    public enum NavMoveMode
    {
        Walking = 0,
        Running = 2,
        Interact = 4,
    }
}
