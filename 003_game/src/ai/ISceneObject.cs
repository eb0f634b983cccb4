/*
 * Contract for objects placed in a scene. It combines movement, entity identity, ticking and
 * disposal with a mission symbol, a map icon generator, an entity type, child component lookups
 * and nearby data.
 */
using System;
using game.physic;
using game.ui;
using pure.stateMachine;
using pure.ticker;
using System.Collections.Generic;
using game.mono.data;

namespace game.ai
{
    namespace entity
    {
        #region scene objects
        public interface ISceneObject : IMovable, IEntity, ITicker, IDisposable
        {
            int missionSymbol { get; set; }

            /// <summary>
            /// 运行时地图上icon
            /// </summary>
            IMapIconGenerator mapGenerator { get; set; }

            EntityType entityType { get; set; }

            T GetComponentInChildren<T>(); //unity3d geta way to avoid uselss skinned mesh render exception.

            /// <summary>
            /// Returns an IList rather than a fixed array type, giving callers indexed access.
            /// </summary>
            IList<T> GetComponentsInChildren<T>();

            NearbyData nearbyData { get; set; }
        }
        #endregion

    }
}
