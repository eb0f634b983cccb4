/*
 * Ends skill protection when the attack stops, which is the default, when time runs out, or on a
 * successful hit.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum SkillProtectMode
            {
                Forever = 0, //攻击终止

                Duration, //时间终止

                StopOnHit, //命中成功终止
            }
        }
    }
}
