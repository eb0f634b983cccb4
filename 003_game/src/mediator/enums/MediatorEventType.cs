namespace game.mediator.enums
{
    /// <summary>
    /// Sent to MediatorEvent listeners as int.
    /// </summary>
    public enum MediatorEventType
    {
        OnInit,
        OnShow,
        OnHide,
        OnVisible
    }
}
