/*
 * Pooled tween contract exposing only Release.
 */
namespace pure.utils.tween
{
    public interface IPoolableTween
    {
        void Release();
    }
}
