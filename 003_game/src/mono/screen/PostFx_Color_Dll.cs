/*
 * Abstract post effect base that carries a colour matrix.
 */
using pure.utils.color;

namespace game.mono.screen
{
    public abstract class PostFx_Color_Dll : PostFxBase
    {
        public ColorMatrix color;
    }
}
