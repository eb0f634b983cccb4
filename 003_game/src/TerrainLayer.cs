/*
 * Terrain flags for an entity's location. None is zero and Safe takes the first bit, which leaves
 * the higher bits free.
 */
using System;

namespace game
{
    namespace ai.entity
    {
        #region terrain layer
        /// <summary>
        /// 地势
        /// </summary>
        [Flags]
        public enum TerrainLayer
        {
            None = 0,

            Safe = 1 << 0, // 安全区
        }
        #endregion
    }
}
