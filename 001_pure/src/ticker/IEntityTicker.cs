/*
 * Adds and removes entities, returning a value of the argument's own type.
 */
using pure.stateMachine;

namespace pure.ticker
{
    public interface IEntityTicker
    {
        T Add<T>(T t) where T : class, IEntity;

        T Remove<T>(T t) where T : class, IEntity;
    }
}
