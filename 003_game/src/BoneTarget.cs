/*
 * Names the three actors a bone reference can point at: the host, the target or the main target.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum BoneTarget
            {
                Host,

                Target,

                MainTarget
            }
        }
    }
}
