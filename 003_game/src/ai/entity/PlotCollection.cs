/*
 * Plays plots for one entity one at a time in the order they were queued. Enqueu starts the new
 * plot at once if nothing is playing, and Tick clears the current plot when it reports done and
 * then starts the next one. SetEntity must be called before anything plays, since each plot is
 * started with that entity.
 */
using System.Collections.Generic;
using game.mono.mono;
using pure.lua;
using pure.stateMachine;
using pure.ticker;

namespace game.ai.entity
{
    public sealed class PlotCollection : IAuxInternalTick
    {
        private class plot_unit
        {
            internal Plot_Dll plot;
            internal ILuaActionCallBack callback;

            public bool isDone
            {
                get
                {
                    // A unit with no plot counts as finished.
                    return plot == null || plot.Done();
                }
            }
        }

        private readonly Queue<plot_unit> _queue = new Queue<plot_unit>();

        private IModelEntity _entity;

        public void Enqueu(Plot_Dll plot, ILuaActionCallBack call)
        {
            _queue.Enqueue(new plot_unit
            {
                plot = plot,
                callback = call
            });
            play_next();
        }

        private plot_unit _current;

        /// <summary>
        /// Starts a plot only when none is playing and one is waiting.
        /// </summary>
        private void play_next()
        {
            if (_current != null)
            {
                return;
            }
            if (_queue.Count == 0)
            {
                return;
            }
            _current = _queue.Dequeue();
            _current.plot.Play(_entity, _current.callback);
        }

        public void SetEntity(IEntity entity)
        {
            // The cast throws if the entity is not an IModelEntity.
            _entity = (IModelEntity)entity;
        }

        public void Enter()
        {
        }

        /// <summary>
        /// Clearing a finished plot and starting the next one happen in the same tick.
        /// </summary>
        public void Tick(double now)
        {
            if (_current != null && _current.isDone)
            {
                _current = null;
            }

            play_next();
        }

        public void Exit()
        {
        }
    }
}
