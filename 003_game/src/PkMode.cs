/*
 * Player-kill modes from peace through guild, team and camp to all, with PEACE at zero.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            public enum PkMode
            {
                PEACE = 0,
                GUILD,
                TEAM,
                CAMP,
                ALL
            }
        }
    }
}
