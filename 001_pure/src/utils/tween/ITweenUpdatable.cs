/*
 * Tween contract that is updated and reports its TweenState.
 */
namespace pure.utils.tween
{
    public interface ITweenUpdatable
    {
        void Update();

        TweenState state { get; }
    }
}
