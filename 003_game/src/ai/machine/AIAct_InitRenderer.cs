/*
 * Attaches a new ComplexRenderer to the entity, copies the node's display settings into it, then
 * fills it with child renderers. Simple type adds one child named by property; Complex type runs
 * every child node between BeginAdd and EndAdd, so nodes such as AIAct_InitChildRenderer can add
 * to it. The node succeeds at once.
 */
using System;
using game.ai.entity;
using pure.behavior;
using pure.database;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_InitRenderer : CpxAction {
        public string property;
        public int supportAngle;
        public int angleOffset;
        public bool mirror;
        public float mirrorSector;
        public bool faceCamera;
        public float faceCameraOffsetY;
        public RendererType type;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.COMPLETE;

            var entity = input.GetEntity<IModelEntity>();
            var cr = entity.Attach(new ComplexRenderer());
            // Visibility is copied from the entity at attach time, so the renderer starts in the
            // entity's current state.
            cr.visible = entity.visible;
            cr.mirror = mirror;
            cr.supportAngle = supportAngle;
            cr.angleOffset = angleOffset;
            cr.mirrorSector = mirrorSector;
            cr.faceCamera = faceCamera;
            cr.faceCameraOffsetY = faceCameraOffsetY;
            switch (type) {
                case RendererType.Simple:
                    add_simple(cr);
                    break;
                case RendererType.Complex:
                    // Child nodes run in index order with the same input, and EndAdd is called
                    // only after the last one, the same Begin/End pairing that add_simple uses.
                    cr.BeginAdd(numChildren);
                    for (var i = 0; i < numChildren; i++) GetChildAt(i).Update(input, output);
                    cr.EndAdd();
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Adds one child with no bone requirement and an empty support list, wrapped in
        /// BeginAdd(1) and EndAdd like the Complex path.
        /// </summary>
        void add_simple(ComplexRenderer cr) {
            cr.BeginAdd(1);
            var child = new ChildRenderer {
                name = property,
                boneMode = BoneBundleMode.None,
                requireBone = string.Empty,
                support = ZeroBuffer<string>.Buffer,
            };
            cr.Add(child);
            cr.EndAdd();
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => BehaviorStatus.Success;
    }
}
