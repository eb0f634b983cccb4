namespace game.mediator.enums
{
    /// <summary>
    /// Whether a panel component acts before or after the show/hide fade.
    /// </summary>
    public enum ShowHidePhase
    {
        BeforeFade,
        AfterFade
    }
}
