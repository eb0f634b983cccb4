/*
 * Pins an entity to a transform. On entry it saves the entity's physics status and sets it to 0,
 * then snaps the entity to the target at once. Each tick copies the target's position, full
 * rotation and/or Y angle, as the adhesion flags select, and detaches itself once the target is
 * destroyed. On exit the saved physics status is restored.
 */
using game.ai.entity;
using game.ai.scenetree;
using game.physic;
using pure.physic;
using pure.stateMachine;
using pure.ticker;
using UnityEngine;

namespace game.ai.auxliliary
{
    public class Aux_PinBone : IAuxInternalTick
    {
        readonly TransformAdhesion _mode;
        Transform _target;
        PhysicStatus _cache;
        IModelEntity _entity;

        public Aux_PinBone(Transform target, TransformAdhesion attachMode)
        {
            _target = target;
            _mode = attachMode;
        }

        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = entity as IModelEntity;
        }

        void IAuxiliary.Enter()
        {
      
            _cache = _entity.physicStatus;
            // Zero physics status, for example, makes Aux_Physic stop moving the entity's
            // collision cylinders while it is pinned.
            _entity.physicStatus = 0;
            if (_target)
            {
                ((ITicker)this).Tick(_entity.time.time);
                return;
            }
            // A target that is already missing detaches at once; Exit still runs and restores the
            // cached status.
            _entity.Detach<Aux_PinBone>(this);
        }

        void ITicker.Tick(double now)
        {
            if (!_target)
            {
                _entity.Detach<Aux_PinBone>(this);
                return;
            }
            // The flags are tested separately, so Position combined with RotateY moves the entity
            // and turns it only around the vertical axis.
            if ((_mode & TransformAdhesion.Position) != 0)
            {
                _entity.MoveTo(_target.position);
            }
            if ((_mode & TransformAdhesion.Rotate) != 0)
            {
                _entity.rotate = _target.rotation;
            }
            if ((_mode & TransformAdhesion.RotateY) != 0)
            {
                _entity.orientation = _target.rotation.eulerAngles.y;
            }
        }

        void IAuxiliary.Exit()
        {
            // Guarded so that repeated exits restore the status only once.
            if (_entity != null)
            {
                _entity.physicStatus = _cache;
                _entity = null;
            }
            _target = null;
        }
    }
}
