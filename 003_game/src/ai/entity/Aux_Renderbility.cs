/*
 * Writes the entity's inView flag once per tick; the renderer auxiliaries read it to decide
 * whether to load and show. The test builds an axis-aligned box around the entity and asks the
 * camera whether it is in view.
 */
using game.physic;
using pure.stateMachine;
using UnityEngine;
using XLua;
using pure.utils.mathTools;
using pure.ticker;
using game.manager;

namespace game.ai.entity
{
    [LuaCallCSharp]
    [BlackList]
    [CallCSharp(CallCSharp.RunIn.frame)]
    public class Aux_Renderbility : IAuxInternalTick
    {
        IModelEntity _entity;

        void IAuxiliary.SetEntity(IEntity entity) { _entity = entity as IModelEntity; }

        void IAuxiliary.Enter() {}

        bool calc()
        {
            // SceneCenter.mainCamera is preferred, Camera.main is the fallback, and with neither
            // the entity counts as out of view.
            var cam = SceneCenter.mainCamera ? SceneCenter.mainCamera : Camera.main;
            if (!cam)
                return false;

            if (!_entity.visible)
                return false;

            var pos = _entity.position;
            var radius = _entity.radius;
            var height = _entity.height;

            // Example: position (0,0,0), radius 0.5 and height 2 give center (0,1,0) and size
            // (1,2,1).
            var center = new Vector3(pos.x, pos.y + height * 0.5f, pos.z);
            var size = new Vector3(radius * 2, height, radius * 2);

            var box = new Bounds(center, size);

            return cam.InCamera(box);
        }

        void ITicker.Tick(double now)
        {
            _entity.inView = calc();
        }

        void IAuxiliary.Exit() {}
    }
}
