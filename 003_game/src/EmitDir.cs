/*
 * Chooses the emit direction: toward the target position, which is the default, or along the
 * current orientation.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum EmitDir
            {
                TargetPos = 0,

                Orient
            }
        }
    }
}
