/*
 * Monster ranks, with None set to minus one so that zero, the default, means an ordinary monster.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            public enum MonsterType
            {
                Monster = 0,
                Elite,
                Boss,

                None = -1
            }
        }
    }
}
