/*
 * Base for components that supply a tree; Awake records the instance ids, and OnSceneStart builds
 * the tree early when parseOnAwake is set.
 */
using game.mono.mono;
using pure.database.tree;
namespace game.mono.ai
{
    public abstract class TreeSource<T> : AwakableMono
        where T : TreeCore
    {
        public bool parseOnAwake = false;

        public abstract T GetControl();

        /// <summary>
        /// Zero until Awake has run.
        /// </summary>
        public int gameObjectInstanceId { get; private set; }

        protected void Awake()
        {
            gameObjectInstanceId = gameObject.GetInstanceID();
            selfInstanceId = GetInstanceID();
        }

        public sealed override void OnSceneStart()
        {
            if (!parseOnAwake)
            {
                return;
            }
            GetControl();
        }

        public int selfInstanceId { get; private set; }
    }
}
