/*
 * Delegates, enums and plain structs for navigation, pathfinding and physics simulation.
 */
using System;
using UnityEngine;

namespace pure.physic
{
    public delegate void CppLogCallback(string msg, int type);

    public interface IBoundsVo
    {
        Bounds aabb { get; }
        OctiveTree octive { get; set; }
    }

    public interface IOctiveDectector<in T> where T : IBoundsVo
    {
        bool Check(T obj);
    }

    public enum Movement
    {
        Run = 0,
        Jump = 1,
    }

    [Flags]
    public enum NavDirection
    {
        Forward = 1,
        Backward = 2,
    }

    /// <summary>
    /// Errors are negative and grouped by hundreds: -100s for memory and pointers, -200s for the
    /// path search, and -300s for target lookup, with OK at 0.
    /// </summary>
    public enum NavError
    {
        OK = 0,
        ERR_OUT_MEM = -100,
        ERR_NULL_PTR = -102,
        ERR_OVER_MAX_LOOP = -201,
        ERR_OPEN_EMPTY = -202,
        ERR_PATH_FIND_FAIL = -203,
        ERR_INSUFFICENT_BUFFER = -204,
        ERR_NO_TARGET_FOUND = -301,
    }

    public enum NavJumpDir
    {
        Order = 0,
        Reverse = 1,
    }

    public struct NavLocationInfo
    {
        public Vector3 pos;
        public int triangle;
        public short layer;
        public bool passable;
    }

    public struct PathFindContext
    {
        public Vector3 source;
        public Vector3 destiny;
        public float radius;
        public int loopAdd;
    }

    [Flags]
    public enum PathFoundResult
    {
        Success = 1,
        ReachMax = 2,
        OpenEmpty = 4,
        Failure = 8,
        /// <summary>
        /// SomethingWrong is 2|4|8 = 14, so (result &amp; SomethingWrong) != 0 tests for any
        /// non-success bit.
        /// </summary>
        SomethingWrong = ReachMax | OpenEmpty | Failure,
    }

    [Flags]
    public enum PhysicMode
    {
        /// <summary>
        /// None is 0, so modes combine by OR and None sets no bits.
        /// </summary>
        None = 0,
        UseGravity = 1,
        UseGeometry = 2,
        UseCollide = 4,
        UseRvo = 8,
    }

    public struct PlantInstance
    {
        public Vector3 position;
        public Vector3 force;
        public int start;
        public int numVertices;
    }

    public enum TerrainMode
    {
        Passable = 0,
        Block = 1,
        Safe = 2,
        Team = 3,
    }

    /// <summary>
    /// C# structs lay out fields sequentially by default, so reordering or retyping fields in these
    /// cpp_ structs changes their memory layout.
    /// </summary>
    public struct cpp_agent
    {
        public long id;
        public int triangle;
        public float weight;
        public float radius;
        public float maxSpeed;
        public short mode;
        public cpp_vector3 pos;
        public cpp_vector3 velocity;
        public cpp_vector3 prefVelocity;
        public float neighborDistance;
        public float timeHorizon;
        public float timeHorizonObst;
        public float obstDistance;
    }

    public struct cpp_bullet
    {
        public long id;
        public int triangle;
        public byte useGravity;
        public byte useCollide;
        public byte stopped;
        public cpp_vector3 prevPosition;
        public cpp_vector3 position;
    }

    public struct cpp_rvo
    {
        public float delta;
    }
}
