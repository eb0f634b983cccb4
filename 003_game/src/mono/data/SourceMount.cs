/*
 * A serializable mount action entry: a SourceActionCore plus a MountAction mode.
 */
using System;
using pure.refactor;

namespace game.mono.data
{
    [Serializable]
    public class SourceMount : SourceActionCore
    {
        [EnumDescriptor]
        public MountAction mode;
    }
}
