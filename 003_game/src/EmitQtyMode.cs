/*
 * Chooses how the emit count is found: taken from input, which is the default, or worked out from
 * distance.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum EmitQtyMode
            {
                //轮次切换技能者
                Input = 0,

                //根据距离动态计算总数
                ByDistance,
            }
        }
    }
}
