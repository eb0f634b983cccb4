/*
 * Defines the base of loaded trees and a typed parent and child array on top of it. Bin2Tree
 * creates nodes and calls AddNode, which links each child to its parent and appends it. Foreach
 * then walks a node together with its children.
 */
using System;

namespace pure.database.tree
{
    public abstract class TreeCore
    {
        public string treeSourceKey { get; set; }

        public int treeSourceId { get; set; }

        // Pre-order position in the loaded tree; the slot of this node in a BtWorkData.
        internal int treeIndex;

        public int hierarchyId => treeIndex;

        internal abstract void AddNode(TreeCore child);
    }

    public abstract class GenericTreeArray<T> : TreeCore where T : GenericTreeArray<T>
    {
        /// <summary>
        /// Starts as the shared empty buffer. AddNode resizes into a new array, so the shared
        /// buffer is never written.
        /// </summary>
        private T[] _children = ZeroBuffer<T>.Buffer;

        public T parent { get; private set; }

        public int numChildren => _children.Length;

        public T GetChildAt(int index)
        {
            return index < 0 || index >= _children.Length ? null : _children[index];
        }

        /// <summary>
        /// With toChild true the whole subtree is visited depth-first in pre-order; with false only
        /// this node and its direct children are visited.
        /// </summary>
        public void Foreach(Action<T> act, bool toChild = true)
        {
            act((T)this);
            foreach (var c in _children)
            {
                if (toChild) c.Foreach(act, true);
                else act(c);
            }
        }

        public void Foreach<TArg>(Action<T, TArg> act, TArg arg, bool toChild = true)
        {
            act((T)this, arg);
            foreach (var c in _children)
            {
                if (toChild) c.Foreach(act, arg, true);
                else act(c, arg);
            }
        }

        internal sealed override void AddNode(TreeCore child)
        {
            var c = (T)child;
            c.parent = (T)this;
            // Each add reallocates the array, so building n children copies on the order of n²
            // references.
            Array.Resize(ref _children, _children.Length + 1);
            _children[_children.Length - 1] = c;
        }
    }

    public abstract class RuntimeTreeArray<T> : GenericTreeArray<T> where T : RuntimeTreeArray<T>
    {
        public bool enabled = true;
    }
}
