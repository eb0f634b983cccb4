/*
 * Chooses bullet spacing: a fixed gap by default, or an even split across the span.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum BulletSpaceMode
            {
                Constant = 0, //间隔不变
                Divide, //平均分布
            }
        }
    }
}
