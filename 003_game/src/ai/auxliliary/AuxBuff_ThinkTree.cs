/*
 * A timed buff swaps in a personality tree loaded from an asset. On enter, it clears the current
 * target and adds itself to the entity's think collection, but only if the tree loads. On exit, it
 * clears the target again only if it was actually in the collection. As a result, a failed load
 * leaves the target untouched at both ends.
 */
using pure.assetdb;
using pure.stateMachine;
using game.ai.entity;
using game.ai.personality;
using game.mono.data;
using UnityEngine;

namespace game.ai.auxliliary {
    public class AuxBuff_ThinkTree : TimeoutAuxiliary, IAuxBuff {
        public long buffId { get; }
        public ThinkPhase phase { get; }

        public AuxBuff_ThinkTree(long id, double due, ThinkPhase p, string asset) : base(due) {
            buffId = id;
            this.phase = p;
            this._asset = asset;
        }

        protected override void OnEnter() {
            // If the tree is not found, _root stays null and the buff has no effect.
            if (TreeFileUtils.TryGet<PersonalityRoot>(_asset, out _root)) {
                clear_target();
                entity.thinkCollection.Add(this);
            }
        }

        void clear_target() {
            entity.targets.Set(TargetType.Current, null);
        }

        protected override void OnExit() {
            if (entity.thinkCollection.Remove(this)) {
                clear_target();
            }

            base.OnExit();
        }

        public PersonalityRoot tree {
            get { return _root; }
        }

        private readonly string _asset;
        private PersonalityRoot _root;
    }
}
