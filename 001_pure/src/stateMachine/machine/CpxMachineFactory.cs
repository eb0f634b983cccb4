using System;
using System.Collections.Generic;
using pure.database.tree;
using pure.refactor.serialize;

namespace pure.stateMachine.machine
{
    // Maps a stored node code (the hash of the class's full name) to the action or condition
    // class, scanning the assembly once.
    public static class CpxMachineFactory
    {
        private static readonly Dictionary<int, Type> s_actions = Bin2Tree.Scan(typeof(CpxAction));
        private static readonly Dictionary<int, Type> s_conditions = Bin2Tree.Scan(typeof(CpxCondition));

        public static CpxAction GetAction(int code)
        {
            return s_actions.TryGetValue(code, out var t) ? (CpxAction)Activator.CreateInstance(t) : null;
        }

        public static CpxCondition GetCondition(int code)
        {
            return s_conditions.TryGetValue(code, out var t) ? (CpxCondition)Activator.CreateInstance(t) : null;
        }

        public static string GetName(int code)
        {
            return s_actions.TryGetValue(code, out var t) || s_conditions.TryGetValue(code, out t) ? t.FullName : code.ToString();
        }

        public static void Read(CpxCore node, int code, IByteReader bytes, IList<string> stringPool)
        {
            Bin2Tree.ReadFields(node, bytes, stringPool);
        }

        public static void StartWatch(RpxController controller)
        {
            // Debug watch hook for editor tools; the client build watches nothing.
        }
    }
}
