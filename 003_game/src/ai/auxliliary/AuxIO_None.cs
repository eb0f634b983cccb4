/*
 * A shared do-nothing IAuxIO. Its lifecycle, tick and flush methods are empty, and its camera,
 * entity and heap accessors return null, zero or identity.
 */
using game.ai.entity;
using game.cam;
using pure.ticker;
using UnityEngine;

namespace game.ai.auxliliary
{
    public class AuxIO_None : IAuxIO
    {
        /// <summary>
        /// The private constructor keeps Default as the only instance, and ModelEntity starts with
        /// it as its IO.
        /// </summary>
        private AuxIO_None()
        {
        }

        public static AuxIO_None Default { get; } = new AuxIO_None();

        public void SetEntity(pure.stateMachine.IEntity v)
        {
        }

        public void Enter()
        {
        }

        public void Exit()
        {
        }

        public void Tick(double now)
        {
        }

        ICameraOperator IAuxIO.cameraOperator => null;
        IModelEntity IAuxIO.entity => null;
        Vector3 IAuxIO.cameraPosition => Vector3.zero;
        public Quaternion cameraRotate => Quaternion.identity;
        TickerHeap IAuxIO.heap => null;

        void IAuxIO.Flush()
        {
        }
    }
}
