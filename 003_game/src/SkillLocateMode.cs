/*
 * How a skill picks its aim: facing direction by default, an automatic lock, or a manual locate.
 */
using game;

namespace game
{
    namespace ai
    {
        namespace machine
        {
            namespace vo
            {
                public enum SkillLocateMode
                {
                    FaceTo = 0, //Orientation
                    AutoLock, //UI表现锁定某个目标
                    ManualLocate, //手动定位目标，有UI表现
                }
            }
        }
    }
}
