/*
 * Keeps a spatial cell, AOI_Grid, nested in AOI_GridManager. Each cell records its bounds and a
 * list of movable objects, and answers area queries by testing each object's bounding square
 * against both the query rect and the cell's own bounds. The square is the object's x/z position
 * plus and minus its radius. Cells are recycled through a static pool, so Get reinitializes the
 * bounds and Release empties the list before the cell goes back.
 */
using System;
using System.Collections.Generic;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.Assertions;
using game.physic;
// ReSharper disable PossibleNullReferenceException

namespace game.ai.entity
{
    public class AOI_GridManager
    {
        class AOI_Grid : IAoiBlock
        {
            private static readonly ObjectPool<AOI_Grid> pool = new ObjectPool<AOI_Grid>();
            private readonly List<IMovable> _objects = new List<IMovable>();
            private float _x;
            private float _y;
            private float _xMax;
            private float _yMax;

            /// <summary>
            /// Pooled instances keep their old bounds, so ctor overwrites all four edges before the
            /// cell is handed out.
            /// </summary>
            internal static AOI_Grid Get(Rect rect)
            {
                var result = pool.Get();
                result.ctor(rect);
                return result;
            }

            void ctor(Rect rect)
            {
                _x = rect.x;
                _y = rect.y;
                _xMax = rect.xMax;
                _yMax = rect.yMax;
            }

            internal void Add(IMovable entity)
            {
                // Duplicates are ignored, so adding the same entity twice leaves one entry.
                if (_objects.Contains(entity)) return;
                _objects.Add(entity);
            }

            // 范围必须完整
            internal void AddTo<T, TP>(Rect rect, ICollection<T> to, TP predicate) where T : class, IMovable
                where TP : struct, IAOIPredicator<T>
            {
                var x = rect.x;
                var y = rect.y;
                var xMax = rect.xMax;
                var yMax = rect.yMax;
                for (var i = 0; i < _objects.Count; i++)
                {
                    var o = _objects[i];
                    if (!overlap(x, y, xMax, yMax, o)) continue;
                    // An object in this cell is reported only if its square also touches the cell
                    // itself, not just the query rect.
                    if (!overlap(_x, _y, _xMax, _yMax, o)) continue;

                    var exp = o as T;
                    if (exp == null || !predicate.Check(exp)) continue;
                    to.Add(exp);
                }
            }

            private static bool overlap(float x, float y, float xMax, float yMax, IMovable o)
            {
                var pos = o.position;
                var radius = o.radius;
                return overlap(x, y, xMax, yMax, pos.x - radius, pos.z - radius, pos.x + radius, pos.z + radius);
            }

            private static bool overlap(float ax, float ay, float amx, float amy, float bx, float by, float bmx,
                float bmy)
            {
                // Touching on the low side counts: with ax 0 and bmx 0 the test passes, but bx
                // equal to amx fails.
                return bmx >= ax && bx < amx && bmy >= ay && by < amy;
            }

            public void Remove(IMovable entity)
            {
                _objects.Remove(entity);
            }

            internal void Release()
            {
                _objects.Clear();
                pool.Release(this);
            }
        }
    }
}
