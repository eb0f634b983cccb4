namespace game.ui
{
    using UnityEngine;

    public abstract class LogSetting_Dll : MonoBehaviour
    {
        public enum Mode
        {
            ByTime,
            OnByOne
        }

        public int id;

        [Range(1, 50)] public int max = 1;

        public float interval = 0.5f;

        public Mode mode;

        /// <summary>
        /// Registers on every enable, so enabling again with the same id throws in RegisterPool.
        /// Here max is limited to 1 to 50.
        /// </summary>
        protected void OnEnable()
        {
            if (mode == Mode.ByTime)
                LogManager.RegisterPool(new LogPool_Time(id, GetComponent<RectTransform>(), interval, max));
            else
                LogManager.RegisterPool(new LogPool_One(id, GetComponent<RectTransform>(), interval, max));
        }
    }
}
