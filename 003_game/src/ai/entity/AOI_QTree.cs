/*
 * Sorts movable objects into a quadtree over the x/z plane, so area queries only visit nodes whose
 * rectangles overlap the query. Insert descends to the deepest child, up to the maximum level,
 * whose rectangle strictly contains the object's circle. It stores the object there and records
 * that node as the object's aoiblock, and re-inserting moves the object out of its previous block.
 * Child nodes come from a static pool and are built on demand, and collect walks the same tree
 * depth-first. Dispose returns every descendant to the pool and detaches all objects, but the node
 * it is called on is not itself released.
 */
using System;
using System.Collections.Generic;
using game.physic;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.Assertions;

namespace game.ai.entity
{
    /// <summary>
    /// 四叉树空间划分插入
    /// 所有的视野插入都必须是带有精确半径的球
    /// </summary>
    public class AOI_QTree : IAoi, IAoiBlock
    {
        private static readonly ObjectPool<AOI_QTree> pool = new ObjectPool<AOI_QTree>();
        private readonly AOI_QTree[] _children = new AOI_QTree[4];
        private readonly HashSet<IMovable> _objects = new HashSet<IMovable>();
        private readonly object _locker = new object();

        /// <summary>
        /// Quadrant number inside the parent, 0 to 3, read only by ToString.
        /// </summary>
        private int _index;

        /// <summary>
        /// Depth limit copied to every node of a tree; nodes at this level keep their objects
        /// instead of passing them down.
        /// </summary>
        private int _maxlevel;
        private int _level;

        private float _x;
        private float _y;

        private float _xMax;
        private float _yMax;

        private float _width;
        private float _height;

        public AOI_QTree()
        {
        }

        public AOI_QTree(int max, Rect startRect)
        {
            _maxlevel = max;
            set_rect(startRect.x, startRect.y, startRect.width, startRect.height);
        }


        private void set_rect(float x, float y, float w, float h)
        {
            _x = x;
            _y = y;
            _xMax = x + w;
            _yMax = y + h;
            _width = w;
            _height = h;
        }

        public void Insert(IMovable entity)
        {
            lock (_locker)
            {
                // Children are tried in order 0 to 3 and each missing one is built while
                // searching, so an insert can create up to four siblings even when the object fits
                // none of them.
                if (_level < _maxlevel)
                {
                    for (var i = 0; i < 4; i++)
                    {
                        var child = _children[i] ?? build_child_at(i);

                        if (!ReferenceEquals(child, this))
                        {
                            // Only a child that fully contains the circle takes the object; an
                            // object straddling a quadrant boundary stays in this node.
                            if (child.overlap(entity))
                            {
                                child.Insert(entity);
                                return;
                            }
                        }
                        else
                            throw new Exception("the obj from pool == this");
                    }
                }

                // Re-inserting into the same node does nothing; otherwise the entity leaves its
                // old block first, so one block holds it at a time.
                if (ReferenceEquals(entity.aoiblock, this)) return;

                if (entity.aoiblock != null)
                    entity.aoiblock.Remove(entity);
                _objects.Add(entity);
                entity.aoiblock = this;
            }
        }

        public void Remove(IMovable entity)
        {
            lock (_locker)
            {
                // Removal only acts when this node owns the entity, so calling it on another node
                // leaves the entity untouched.
                if (ReferenceEquals(entity.aoiblock, this))
                {
                    _objects.Remove(entity);
                    entity.aoiblock = null;
                }
            }
        }

        void IAoi.GetObjectInArea<T>(in Rect area, ICollection<T> to)
        {
            var predicate = new non_filer<T>();
            // non_filer accepts everything, letting the unfiltered overload share collect with the
            // filtered ones.
            collect(area.x, area.y, area.xMax, area.yMax, to, ref predicate);
        }

        void IAoi.GetObjectInArea<T, TPredicator>(in Rect area, ICollection<T> to, TPredicator predict)
        {
            collect(area.x, area.y, area.xMax, area.yMax, to, ref predict);
        }

        void IAoi.GetObjectInArea<T, TPredicator>(in Rect area, ICollection<T> to, ref TPredicator predict)
        {
            collect(area.x, area.y, area.xMax, area.yMax, to, ref predict);
        }

        private static bool overlap(float x, float y, float xMax, float yMax, IMovable o)
        {
            var pos = o.position;
            var radius = o.radius;
            return overlap(x, y, xMax, yMax, pos.x - radius, pos.z - radius, pos.x + radius, pos.z + radius);
        }

        struct non_filer<T> : IAOIPredicator<T> where T : class, IMovable
        {
            public bool Check(T obj)
            {
                return true;
            }
        }

        /// <summary>
        /// The predicate is passed by ref so a stateful struct keeps its changes across the whole
        /// recursive walk.
        /// </summary>
        private void collect<T, TP>(float x, float y, float xMax, float yMax, ICollection<T> to, ref TP predicate)
            where T : class, IMovable where TP : struct, IAOIPredicator<T>
        {
            lock (_locker)
            {
                // Prunes the subtree when the query misses this node's rect; stored objects are
                // then checked one by one with their bounding squares.
                if (!overlap(x, y, xMax, yMax)) return;
                foreach (var o in _objects)
                {
                    var c = o as T;
                    if (c != null && overlap(x, y, xMax, yMax, c) && predicate.Check(c))
                        to.Add(c);
                }

                for (var i = 0; i < 4; i++)
                    if (_children[i] != null)
                        _children[i].collect(x, y, xMax, yMax, to, ref predicate);
            }
        }

        private bool overlap(IMovable entity)
        {
            return overlap(entity.position, entity.radius);
        }

        private static bool overlap(float ax, float ay, float amx, float amy, float bx, float by, float bmx, float bmy)
        {
            // Strict comparisons: rectangles that only share an edge do not overlap.
            return bmx > ax && bx < amx && bmy > ay && by < amy;
        }

        private bool overlap(float x, float y, float xMax, float yMax)
        {
            return xMax > _x && x < _xMax && yMax > _y && y < _yMax;
        }

        private bool overlap(Vector3 position, float radius)
        {
            // This tests containment, not overlap: for a node spanning x 0..10, x 5 with radius 4
            // fits but radius 5 does not.
            return position.x - radius > _x && position.x + radius < _xMax && position.z - radius > _y &&
                   position.z + radius < _yMax;
        }

        private AOI_QTree build_child_at(int idx)
        {
            lock (_locker)
            {
                var child = pool.Get();
                Array.Clear(child._children, 0, 4);
                child._maxlevel = _maxlevel;
                child._level = _level + 1;
                child._index = idx;
                // idx % 2 selects the upper x half and idx >> 1 the upper y half: for a 100x100
                // node at 0,0, idx 3 gives the 50x50 rect at 50,50.
                child.set_rect(_x + _width * 0.5f * (idx % 2), _y + _height * 0.5f * (idx >> 1), _width * 0.5f,
                    _height * 0.5f);
                _children[idx] = child;
                return child;
            }
        }

        public override string ToString()
        {
            return $"QT({_level}: {_index}) [x:{_x},y:{_y},w:{_width},h:{_height},mx{_xMax},my:{_yMax}]";
        }

        /// <summary>
        /// Detaches objects before pooling each node, so no entity keeps an aoiblock pointing into
        /// a recycled node.
        /// </summary>
        private static void release(AOI_QTree qt)
        {
            for (var i = 0; i < 4; i++)
            {
                var child = qt._children[i];
                if (child != null)
                    release(child);
                qt._children[i] = null;
            }

            foreach (var o in qt._objects)
                o.aoiblock = null;
            qt._objects.Clear();
            pool.Release(qt);
        }

        /// <summary>
        /// Releases all children and clears this node's objects, leaving this node empty but usable
        /// for new inserts.
        /// </summary>
        private void do_dispose()
        {
            lock (_locker)
            {
                for (var i = 0; i < 4; i++)
                {
                    var child = _children[i];
                    if (child != null)
                        release(child);
                    _children[i] = null;
                }

                foreach (var o in _objects)
                    o.aoiblock = null;

                _objects.Clear();
            }
        }

        public void Dispose()
        {
            do_dispose();
            GC.SuppressFinalize(this);
        }
    }
}
