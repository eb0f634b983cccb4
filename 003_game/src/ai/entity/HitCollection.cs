/*
 * Holds at most one running hit handler for an entity. Add decides whether a new hit replaces the
 * current one, Tick advances the handler and drops it when done, and Clear stops it at once.
 * SetEntity must run before Add, since Add reads the entity's mode.
 */
using game.ai.auxliliary;
using game.ai.entity.handler;
using game.mono.data;
using pure.stateMachine;
using pure.ticker;

namespace game.ai.entity
{
    public class HitCollection:IAuxInternalTick
    {
        #region properties

        public long hitFrame;

        private IModelEntity _entity;

        private IHitHandler _handler;

        public long breakFrame { get; set; }

        #region external API

        /// <summary>
        /// These report false whenever no handler is held.
        /// </summary>
        public bool deadly => _handler != null && _handler.deadly;

        public bool breakable => _handler != null && _handler.breakable;

        public bool running => _handler != null && !_handler.done;

        public bool onAir => _handler != null && _handler.onAir;

        #endregion

        #endregion

        /// <summary>
        /// A hit is refused in InActivate or Back mode, in Dead mode unless ignoreDeadMode is
        /// false, or when the current handler blocks it. Otherwise the current handler is stopped
        /// and the new one starts with it as its predecessor. Returns whether the hit was taken.
        /// </summary>
        public bool Add(HitInfo value,bool ignoreDeadMode = true)
        {
            var mode = _entity.mode;

            if (mode == ActionMode.InActivate || mode == ActionMode.Back)
                return false;

            if (mode == ActionMode.Dead && ignoreDeadMode)
                return false;

            if (_handler != null && _handler.Block(value))
                return false;
            
            if (_handler != null)
                _handler.Stop();

            var prev = _handler;
            _handler = value.GetHandler()
                .SetSelf(_entity)
                .SetPrev(prev)
                .Start();
            return true;
        }

        #region IAuxiliary

        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = (IModelEntity) entity;
        }

        void ITicker.Tick(double now)
        {
            if (_handler == null)
                return;
            _handler.Tick(now);
            if (_handler.done)
            {
                _handler.Stop();
                _handler = null;
            }
        }

        public void Clear()
        {
            if (_handler != null)
            {
                _handler.Stop();
                _handler = null;
            }
        }

        void IAuxiliary.Enter()
        {
        }

        void IAuxiliary.Exit()
        {
        }

        #endregion
    }
}
