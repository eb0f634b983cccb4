/*
 * Display level for fire effects, plus the settings struct used when they are built. The struct
 * carries a display level, a fightable switch that picks collision tags, an optional forced render
 * layer and a parent transform.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum FireDisplay
            {
                Fight,

                Demo,

                Low
            }

            public struct FireFxEnirorment
            {
                public FireDisplay display;

                public bool fightable; //create 前使用 用于判读碰撞使用的tag

                public bool forceLayer;
                public int layer;

                public UnityEngine.Transform space;
            }
        }
    }
}
