/*
 * Contract with a single hook, OnRebuild.
 */
namespace pure.ui
{
    public interface IUIRebuildElement
    {
        void OnRebuild();
    }
}
