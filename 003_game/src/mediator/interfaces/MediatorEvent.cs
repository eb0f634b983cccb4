using XLua;

namespace game.mediator.interfaces
{
    /// <summary>
    /// Listener of a mediator; the first argument is a MediatorEventType as int.
    /// </summary>
    [CSharpCallLua]
    public delegate void MediatorEvent(int type, MediatorCore mediator);
}
