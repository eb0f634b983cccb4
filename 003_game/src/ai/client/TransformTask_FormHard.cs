/*
 * With frame starting at 0, forces the entity to a fixed position and orientation for nine
 * updates, moving the camera as well when the entity is the follow target, and marks the task done
 * on the tenth update.
 */
using game.ai.entity;
using game.manager;

using pure.stateMachine;
using pure.utils.memory;

using UnityEngine;

namespace game.ai.client {
    internal class TransformTask_FormHard : TransformTask {
        internal int frame;

        internal override void Update(double now) {
            if (++this.frame < 10) {
                this.entity.MoveTo(this.position);
                this.entity.orientation = this.orient;
                if (this.entity == SceneCenter.followTarget) {
                    SceneCenter.camCtrl.MoveTo(this.position);
                }
            } else {
                this.done = true;
            }
        }
    }
}
