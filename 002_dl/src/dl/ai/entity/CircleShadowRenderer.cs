/*
 * Keeps a flat shadow object under a model entity: Enter starts reading the material from its
 * stored address, and each Tick first moves any existing shadow to the entity, then, once the read
 * is done with a material, creates the object under the scene root, scaled to twice the radius on
 * X and Z. Exit drops the read and destroys the object.
 */
namespace dl.ai.entity
{
    using game.ai.entity;
    using game.manager;
    using pure.assetdb;
    using pure.stateMachine;
    using UnityEngine;

    /// <summary>
    /// A round shadow of the given radius that follows the entity, drawn with the material loaded
    /// from its address.
    /// </summary>
    public sealed class CircleShadowRenderer : IAuxInternalTick
    {
        private readonly string _material;
        private readonly float _radius;
        private IModelEntity _entity;
        private IAssetTask<Material> _task;
        private GameObject _go;

        public CircleShadowRenderer(string material, float radius)
        {
            _material = material;
            _radius = radius;
        }

        public void SetEntity(IEntity entity)
        {
            _entity = (IModelEntity) entity;
        }

        void IAuxiliary.Enter()
        {
            _task = AssetUtils.Read<Material>(_material);
        }

        void pure.ticker.ITicker.Tick(double now)
        {
            if (_go) _go.transform.position = _entity.position;
            if (_task == null || !_task.isDone) return;
            var mat = _task.asset;
            // Clearing the task makes creation run once per read; a read that yields no material
            // leaves no shadow until Enter runs again.
            _task = null;
            if (!mat) return;
            _go = new GameObject("circle_shadow");
            _go.AddComponent<MeshRenderer>().sharedMaterial = mat;
            _go.transform.SetParent(SceneCenter.root.transform, false);
            _go.transform.position = _entity.position;
            _go.transform.localScale = new Vector3(_radius * 2, 1, _radius * 2);
        }

        void IAuxiliary.Exit()
        {
            _task = null;
            if (_go) Object.Destroy(_go);
            _go = null;
        }
    }
}
