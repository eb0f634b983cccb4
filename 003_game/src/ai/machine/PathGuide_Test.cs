/*
 * Guide toward a given transform, built with scene id -1. It is shown whenever a model entity is
 * followed and the transform's own guide range, if it has one, allows it, and it never deactivates
 * itself.
 */
using game.manager;
using game.mono.range;
using game.ui;
using UnityEngine;

namespace game.ai.machine
{
    public class PathGuide_Test : PathGuide
    {
        readonly Transform _transform;

        readonly MapGuideRange_Dll _range;

        public PathGuide_Test(Transform t, long id) : base(id, -1)
        {
            _transform = t;

            // The guide range is looked up only on the transform itself, not on its children as
            // the other guides do.
            _range = _transform.GetComponent<MapGuideRange_Dll>();
        }

        public override bool TryGetPosition(GuideType type, out Vector3 position)
        {
            position = _transform.position;
            if (SceneCenter.followTarget is not entity.IModelEntity model)
            {
                position = Vector3.zero;
                return false;
            }

            if (_range && !_range.ShowGuide(model.position, position, type))
            {
                position = Vector3.zero;
                return false;
            }

            return true;
        }

        public override void OnEnterScene()
        {
        }
    }
}
