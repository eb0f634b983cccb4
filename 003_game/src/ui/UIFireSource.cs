/*
 * Fixed attack source that names one effect file. Other values are zero or empty, except maxRange
 * 10 and animSpeed 1, and setStyle ignores its input.
 */
using game.ai.machine.vo;

namespace game.ui
{
    class UIFireSource : IAttackSource
    {
        private string[] _fx;
        public long uuid => 0;
        public object fxlist => _fx;
        public float minRange => 0;
        public float maxRange => 10;
        public float animSpeed => 1;
        public float fireRangeMul => 0;
        public int locateMode => 0;
        public string locatePrefab => string.Empty;
        public long skillId => 0;
        public int typeSkillId => 0;
        public int fireMode => 0;
        public float cd => 0;
        public float getBuffProperty(int type) => 0;
        public int canBreak(IAttackSource other) => 0;
        public void setStyle(int type, string style) { }

        /// <summary>
        /// fxlist exposes this one-element array.
        /// </summary>
        public UIFireSource(string fx) { _fx = new string[] {fx}; }
    }
}
