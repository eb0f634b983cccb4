/*
 * Builds one child renderer from the node's fields and adds it to the ComplexRenderer that is
 * already attached to the entity, then records the child's name in the entity's render collection.
 * The ComplexRenderer must be attached first, as AIAct_InitRenderer does before it runs its child
 * nodes in Complex mode. OnStart leaves the context status untouched, and OnUpdate always reports
 * success.
 */
using System;
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_InitChildRenderer : CpxAction {
        public string name;
        public string requireBone;
        public BoneBundleMode boneMode;
        public string[] support;
        public string[] replace;
        public ChildRendererType type;
        public ChildRendererSetting setting;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var entity = input.GetEntity<IModelEntity>();
            var cr = entity.GetAttach<ComplexRenderer>();
            var child = get_renderer();
            cr.Add(child);
            // The name recorded here is the one copied into the child, so it always equals this
            // node's name field.
            entity.renderCollection.Add(child.name);
        }

        /// <summary>
        /// Chooses the concrete class by type; all three receive the same name, bone, support,
        /// replace and setting values, so only the class differs. An unknown type throws
        /// ArgumentOutOfRangeException, which ends OnStart before anything is added.
        /// </summary>
        IChildRenderer get_renderer() {
            switch (type) {
                case ChildRendererType.Simple:
                    return new ChildRenderer {
                        name = this.name,
                        requireBone = this.requireBone,
                        boneMode = this.boneMode,
                        support = this.support,
                        replace = this.replace,
                        setting = this.setting,
                    };
                case ChildRendererType.Combine:
                    return new CombineChildRenderer {
                        name = this.name,
                        requireBone = this.requireBone,
                        boneMode = this.boneMode,
                        support = this.support,
                        setting = this.setting,
                        replace = this.replace,
                    };
                case ChildRendererType.Mount:
                    return new MountRenderer() {
                        name = this.name,
                        requireBone = this.requireBone,
                        boneMode = this.boneMode,
                        support = this.support,
                        setting = this.setting,
                        replace = this.replace,
                    };
                default: throw new ArgumentOutOfRangeException();
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => BehaviorStatus.Success;
    }
}
