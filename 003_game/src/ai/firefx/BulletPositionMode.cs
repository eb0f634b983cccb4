/*
 * Anchor a bullet's position is taken from: the host by default, the target, the hit target or the
 * current target.
 */
namespace game.ai.firefx
{
  //子弹的
    //全部相对于自己的位置偏移!!!!!!!!!!!!!!!!
    //没有相对于角色的朝向!!!!!!!!!!!!!!!!!!!
    
    public enum BulletPositionMode
    {
        Host = 0,
        
        Target,
        
        HitTarget,
        
        CurrentTarget
    }
}
