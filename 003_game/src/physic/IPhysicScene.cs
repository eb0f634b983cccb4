/*
 * Contract for a navigation and physics scene: it exposes its layer, bounds and world-local
 * matrices, is ticked through Update and UpdateAgents, answers path, raycast, surface, passability
 * and jump-path queries, and sets terrain modes on triangles.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.ai.firefx;
using pure.physic;
using pure.refactor.serialize;
using UnityEngine;

namespace game.physic
{
    public interface IPhysicScene
    {
        short layer { get; }
        Rect rect { get; }
        Transform transform { get; }
        bool dynamic { get; }
        bool disposed { get; }
        /// <summary>
        /// This and localToWorld convert between world space and the scene's own space.
        /// </summary>
        Matrix4x4 worldToLocal { get; }
        Matrix4x4 localToWorld { get; }
        void Update();
        void UpdateAgents(double now, IList<IModelEntity> entities, IList<IBullet> bullets, IList<CollideWall> walls);
        PathFoundResult FindPath(PathFindContext ctx, out NavCppPath[] path);
        PathFoundResult FindPath(PathFindContext ctx, UnsafeByteWriter excludes, out NavCppPath[] path);
        bool HeightMap();
        bool Raycast(Ray ray, out Vector3 hit, out int triangle);
        bool GetLocationInfo(ref NavLocationInfo info);
        bool Rayblock(Vector3 src, Vector3 dst, float radius, out Vector3 pos, out int lyoff);
        bool TryPush(Vector3 local_pos, Vector3 world_dir, float radius, float length, out Vector3 dst);
        bool TryScreenPassable(Vector3 src, Vector3 dir, float length, out Vector3 dst);
        Vector3 GetSurface(Vector3 pos);
        Vector3 GetNormal(Vector3 position);
        bool GetTriangle(Vector3 pos, out int triangle);
        bool GetPassable(Vector3 pos);
        /// <summary>
        /// pos and tri are ref, so they carry values in and may come back changed; the bool reports
        /// success.
        /// </summary>
        bool TryGetNearestPassablePosition(ref Vector3 pos, ref int tri, float radius);
        bool TryFindJumpPath(Vector3 pos, ref NavCppJumPath path);
        bool GetJumpPathById(int pathId, NavJumpDir dir, out NavCppJumPath path);
        bool SetJumpPathPolicy(int path, NavDirection dir);
        bool SetTerrainMode(int triangle, TerrainMode mode);
        bool SetTerrainMode(int[] triangles, int size, TerrainMode mode);
        float LocalToWorldOrient(float val);
        bool FindCameraPosition(ref Vector3 pos, Vector3 lookat);
    }
}
