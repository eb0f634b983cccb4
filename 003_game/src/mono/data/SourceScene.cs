/*
 * A serializable scene action entry that adds an action type, a phase and a back mode, which
 * defaults to BackMode.BackBirth.
 */
using System;
using pure.refactor;

namespace game.mono.data
{
    [Serializable]
    public class SourceScene : SourceActionCore
    {
        [EnumDescriptor]
        public ActionType mode;

        [EnumDescriptor]
        public ActionPhase phase;

        [EnumDescriptor]
        public BackMode backMode = BackMode.BackBirth;
    }
}
