using pure.utils.memory;

namespace game.ui
{
    /// <summary>
    /// Puts a pooled copy of prefab under the space content, offsets the camera and plays the
    /// actions when playOnAwake is set.
    /// </summary>
    public abstract partial class UISceneSpace_Dll
    {
        private void UpdateModel()
        {
            if (!isActiveAndEnabled) return;
            EnsureContent();
            ClearChildren();
            if (_portrait)
            {
                _model = GameObjectPool.Get(_portrait);
                _model.transform.SetParent(_content, false);
            }

            UpdateOffset();
            if (playOnAwake) Play();
        }
    }
}
