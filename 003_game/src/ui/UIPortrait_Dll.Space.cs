using pure.utils.memory;

namespace game.ui
{
    /// <summary>
    /// Rebuilds the 3D space from prefab3D and registers it with the space manager, which draws it
    /// every frame.
    /// </summary>
    public abstract partial class UIPortrait_Dll
    {
        private void DrawPrefab()
        {
            DestroySpace();
            if (!_prefab3D || !spaceManager) return;
            _space = new PortraitSpace3D(this, spaceManager);
            _space.SetModel(GameObjectPool.Get(_prefab3D, lifeMode));
            spaceManager.Add(_space);
        }
    }
}
