using game.physic;
using UnityEngine;

namespace game.ai.entity.handler
{
    /// <summary>
    /// 击中后的处理器
    /// hit->use handler to process->other processor after it->...->processor don't make block at last
    /// </summary>
    public interface IHitHandler
    {
        /// <summary>
        /// deadly, done, breakable and onAir can only be read; callers poll them as state.
        /// </summary>
        bool deadly { get; }
        bool done { get; }
        bool breakable { get; }
        bool onAir { get; }


        /// <summary>
        /// common HitHandler use this to create it chain, if you use set back AnimatorController.HitHandler directly, 
        /// belay it, else it maybe wrong.
        /// </summary>
        IHitHandler SetSelf(IModelEntity self);

        /// <summary>
        /// AnimatorController.HitHandler may use this 
        /// </summary>
        IHitHandler SetPrev(IHitHandler prev);

        bool Block(HitInfo info);

        /// <summary>
        /// Start, SetSelf and SetPrev return IHitHandler, so setup can be written as one chain.
        /// Tick takes the current time as a double.
        /// </summary>
        IHitHandler Start();

        void Tick(double now);

        void Stop();
    }
}
