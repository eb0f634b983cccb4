/*
 * Small contracts shared by the database namespaces: weighted random elements, key-value union
 * types, priority items, tree status and return modes, and a generic tree-node interface.
 */
using System;
using System.ComponentModel;
using pure.lua;

namespace pure.database
{
    public interface IRandomElement
    {
        float GetWeight();
    }
}

namespace pure.database.kv
{
    public enum UnionType
    {
        Int = 0,
        Float = 1,
        String = 2,
        Bool = 3,
        Vector = 4,
    }
}

namespace pure.database.priority
{
    public interface IPrioritySetable
    {
        int priority { get; set; }
        bool SameTo(IPrioritySetable item);
        void UpdateBy(IPrioritySetable source);
    }
}

namespace pure.database.tree
{
    [LuaNameSpace]
    public enum CompStatus
    {
        IDLE = 0,
        WAIT = 1,
        RUNING = 2,
        COMPLETE = 3,
        FAILURE = 4,
    }

    public enum CompositionReturnMode
    {
        Nature = 0,
        AlwaysReturnSuccess = 1,
        AlwaysReturnFailure = 2,
    }

    /// <summary>
    /// The Description attributes hold display labels for the two random modes.
    /// </summary>
    public enum CpxRandomMode
    {
        [Description("全随机")]
        FullRandom = 0,
        [Description("列表随机")]
        ListRandom = 1,
    }

    /// <summary>
    /// The self-referencing constraint makes each navigation and edit member take and return the
    /// concrete node type rather than the interface.
    /// </summary>
    public interface ITreeStruct<T> where T : ITreeStruct<T>
    {
        bool open { get; set; }
        int numChildren { get; }
        bool IsLeaf { get; }
        T parent { get; }
        T root { get; }
        T AddChild(T child);
        T AddChildAt(T child, int childIndex);
        T RemoveChild(T child, bool dispose = false);
        T RemoveChildAt(int index, bool dispose = false);
        T GetChildAt(int index);
        int GetChildIndex(T child);
        void Foreach(Action<T> act, bool toChild = true);
        void Foreach(Action<T> act, Predicate<T> predicate);
        T Clone();
        void CopyTo(T to);
        bool CanInsertTo(T obj);
        void RemoveFromParent(bool autoDispose = false);
        bool IsDescendantOf(T item);
    }
}
