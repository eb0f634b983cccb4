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

        private bool registered;

        /// <summary>
        /// Registers on the first enable only, so enabling again does not register the same id twice.
        /// Here max is limited to 1 to 50.
        /// </summary>
        protected void OnEnable()
        {
            if (registered)
                return;
            registered = true;
            if (mode == Mode.ByTime)
                LogManager.RegisterPool(new LogPool_Time(id, GetComponent<RectTransform>(), interval, max));
            else
                LogManager.RegisterPool(new LogPool_One(id, GetComponent<RectTransform>(), interval, max));
        }
    }
}
