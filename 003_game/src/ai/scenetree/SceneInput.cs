/*
 * Per-run input state for scene behaviour trees; Dispose hands borrowed work data back to the root
 * and drops the other references.
 */
using game.ai.entity;
using game.mono.mono;
using pure.behavior;
using pure.utils.timeScale;
using game.scene;

namespace game.ai.scenetree
{
    public class SceneInput : IBehaviorInput
    {
        public const float EPSILON = 0.0001f;
        public double now { get; set; }

        /// <summary>
        /// Always unscaled, built from 1 and 1.
        /// </summary>
        public TimeScale GetTimeScale()
        {
            return new TimeScale(1, 1);
        }

        public BtWorkData workData { get; set; }

        public ProcessMode mode { get; set; }

        public SceneActRoot root;
        public SceneActRunnerBase runner;
        public IModelEntity host;
        public Plot_Dll plot;

        public void Dispose()
        {
            if (cameraTarget != null)
            {
                cameraTarget.Dispose();
                cameraTarget = null;
            }
            // Work data goes back to the root only when both are present; all references are then
            // cleared, so a second Dispose does nothing more.
            if (root != null && workData != null)
            {
                root.BackWorkData(workData);
            }
            root = null;
            workData = null;
            host = null;
            plot = null;
        }

        public CameraTarget cameraTarget;
    }
}
