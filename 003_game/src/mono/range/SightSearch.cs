/*
 * Bundles one sight query's inputs: area index, agent, range and work kind.
 */
using game.physic;

namespace game.mono.range
{
    public struct SightSearch
    {
        public IAoi aoi;
        public SightAgent agent;
        public float searchRange;
        public SightWork work;
    }
}
