/*
 * Bullet direction basis: the launcher direction, host to target, or target to host.
 */
namespace game.ai.firefx
{
    public enum BulletDirMode
    {
        LauncherDir = 0, //朝向目标点
        
        HostToTarget, //宿主至目标
        
        TargetToHost,//目标至宿主
    }
}
