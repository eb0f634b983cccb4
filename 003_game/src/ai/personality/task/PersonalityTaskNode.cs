/*
 * Defines the tasks a personality decision can hand back. Each task names the ActionMode it puts
 * an NPC in and carries the data that mode needs. Execute sets the mode and, for most tasks,
 * stores the task on the NPC's Aux_Npc data as its next task.
 */
using game.ai.entity;
using game.mono.data;
using UnityEngine;

namespace game.ai.personality.task
{
    public abstract class NpcTask
    {
        public abstract ActionMode            type
        {
            get;
        }

        /// <summary>
        /// The task is stored as nextTask only when the entity's data is Aux_Npc; the mode is set
        /// either way.
        /// </summary>
        public virtual void Execute(IModelEntity entity)
        {
            entity.mode           = type;
            if(entity.data is Aux_Npc self)
            {
                self.nextTask = this;
            }
        }
    }

    sealed class NpcTask_Attack : NpcTask
    {
        public override ActionMode        type
        {
            get
            {
                return ActionMode.Attack;
            }
        }
        public IModelEntity   target;

        /// <summary>
        /// Sets the current target instead of storing the task as nextTask.
        /// </summary>
        public override void Execute(IModelEntity npc)
        {
            npc.mode = ActionMode.Attack;
            npc.targets.Set(TargetType.Current, target);
        }
    }

    sealed class NpcTask_CallHelp : NpcTask
    {
        public NpcTask_Investigate source;
        public IModelEntity       wanted
        {
            get
            {
                // Reads through the investigation task, so source must be set before wanted is
                // used.
                return source.wanted;
            }
        }
        public override ActionMode type
        {
            get
            {
                return ActionMode.CallHelp;
            }
        }
    }

    class NpcTask_CallPolice : NpcTask
    {
        public IModelEntity wanted;
        public Vector3      location;
        public int          count;
            
        public override ActionMode type { get {return ActionMode.CallPolice;}}
    }

    class NpcTask_GoHelp : NpcTask
    {
        public IModelEntity helpTarget;
        public IModelEntity wanted;

        public override ActionMode type { get { return ActionMode.Help;}}
    }

    sealed class NpcTask_Flee : NpcTask
    {

        public override ActionMode        type
        {
            get
            {
                return ActionMode.Flee;
            }
        }
        public IModelEntity       awayfrom;
        public Vector3            location;
    }

    class NpcTask_Investigate : NpcTask
    {
        public override ActionMode type
        {
            get
            {
                return ActionMode.Investigate;
            }
        }
        public IModelEntity wanted;
        public Vector3      location;
        public int          count;
    }
}
