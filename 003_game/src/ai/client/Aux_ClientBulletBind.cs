/*
 * Keeps a client bullet pinned to a bone of another entity on each tick, taking the position from
 * the bone slot and, by orient, also only the yaw (1) or the full rotation (2); any other orient
 * value copies the position only. When the bind info tests false the component detaches itself,
 * and a missing target just skips the tick.
 */
using game.ai.entity;
using game.lua;
using game.manager;
using game.physic;
using pure;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.ticker;
using UnityEngine;

namespace game.ai.client
{
  public class Aux_ClientBulletBind : IAuxInternalTick
  {
    private ClientBullet _bullet;
    public Action_BulletBind info;

    public void SetEntity(IEntity entity)
    {
      _bullet = entity as ClientBullet;
    }

    public void Enter()
    {
    }

    public void Exit()
    {
    }

    public void Tick(double now)
    {
      if (!info)
      {
        _bullet.Detach(this);
        return;
      }

      var model = EntityManager.Find<IModelEntity>(info.target);
      if (model == null)
      {
        return;
      }

      var slot = model.boneCollection.GetSlot(info.bone);
      _bullet.MoveTo(slot.position);
      var rotate = slot.rotate;
      if (info.orient == 1)
      {
        _bullet.orientation = rotate.eulerAngles.y;
        return;
      }
      if (info.orient == 2)
      {
        _bullet.rotate = rotate;
      }
    }
  }
}
