/*
 * Carries the per-tick state a personality tree reads: the host entity and its NPC data, the
 * pending messages, and the message chosen by earlier nodes. Set(root) borrows work data from the
 * root, and Reset or Dispose hands it back and clears every field. Set(root) must therefore come
 * before either of them, and the object can be reused after a reset.
 */
using game.ai.entity;
using game.ai.personality.message;
using pure.behavior;
using pure.utils.timeScale;
using System;
using System.Collections.Generic;

namespace game.ai.personality.core
{
    public class PersonalityInput : IBehaviorInput, IDisposable
    {
        /// <summary>
        /// Every message pending for the host; the iteration and condition nodes filter and sort
        /// copies of it.
        /// </summary>
        public IList<MessageEvent> extraMessage;
        /// <summary>
        /// Current message passed from one node to the next; nodes overwrite it to hand data to
        /// their children or siblings.
        /// </summary>
        public MessageEvent message;

        PersonalityRoot _root;
        public bool debuging;

        public double now { get; set; }


        public IModelEntity host { get; private set; }
        public Aux_Npc npc { get; private set; }

        /// <summary>
        /// Always returns a 1,1 scale, so the tree runs unscaled, which matches mode.
        /// </summary>
        public TimeScale GetTimeScale()
        {
            return new TimeScale(1, 1);
        }

        /// <summary>
        /// The work data is borrowed from the root and is only returned through release, which
        /// needs _root to still be set.
        /// </summary>
        public PersonalityInput Set(PersonalityRoot value)
        {
            _root = value;           
            workData = _root.GetWorkData();
            return this;
        }
        public PersonalityInput Set(IModelEntity value)
        {
            host = value;
            // npc is null when the host's data is not an Aux_Npc; nodes that use input.npc assume
            // it is set.
            npc = host.data as Aux_Npc;
            return this;
        }

        #region PersonalityContext Interfaces
        public BtWorkData workData { get; set; }

        public ProcessMode mode => ProcessMode.Normal;

        public void Reset()
        {
            release();
        }

        void release()
        {
            if (workData != null)
            {
                // Returns the borrowed work data to the same root it came from, then nulls it so a
                // second release does nothing.
                _root.BackWorkData(workData);
                workData = null;
            }
            host = null;
            npc = null;
            debuging = false;
            _root = null;
        }
        public void Dispose()
        {
            release();
        }
        #endregion PersonalityContext Interfaces
    }   
}
