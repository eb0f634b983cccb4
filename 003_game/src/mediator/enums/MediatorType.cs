namespace game.mediator.enums
{
    /// <summary>
    /// Kind of a panel; each maps to one MediatorCore subclass registered with MediatorFactory.
    /// </summary>
    public enum MediatorType
    {
        Base,
        Free,
        Cover,
        Customized,
        Child,
        Temporary
    }
}
