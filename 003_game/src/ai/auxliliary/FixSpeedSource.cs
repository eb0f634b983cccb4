/*
 * Supplies a fixed speed: Calculate returns the stored value unchanged.
 */
using game.ai.entity;
using pure.physic;

namespace game.ai.auxliliary
{
    public class FixSpeedSource : ISpeedSource
    {

        public FixSpeedSource(float sp)
        {
            speed = sp;   
        }

        public FixSpeedSource()
        {
            speed = 0;
        }

        public float speed { get; set; }
        public float Calculate()
        {
            return speed;
        }
    }
}
