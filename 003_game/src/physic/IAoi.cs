/*
 * An area index of IMovable entities: Insert adds one, GetObjectInArea fills a caller's collection
 * with those in a rectangle, optionally through a struct predicate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game.physic
{
    public interface IAoiBlock
    {
        void Remove(IMovable entity);
    }

    public interface IAOIPredicator<in T>
    {
        bool Check(T obj);
    }

    public interface IAoi : System.IDisposable
    {
        void Insert(IMovable entity);

        void GetObjectInArea<T>(in Rect area, ICollection<T> to) where T : class, IMovable;

        void GetObjectInArea<T, TPredicator>(in Rect area, ICollection<T> to, TPredicator predict)
            where T : class, IMovable where TPredicator : struct, IAOIPredicator<T>;

        /// <summary>
        /// Passing the predicate by ref lets state it changes during the query reach the caller.
        /// </summary>
        void GetObjectInArea<T, TPredicator>(in Rect area, ICollection<T> to, ref TPredicator predict)
            where T : class, IMovable where TPredicator : struct, IAOIPredicator<T>;
    }
}
