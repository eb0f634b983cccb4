/*
 * Picks a random position to flee to, from areas lying far enough from a given point.
 */
using game.mono.area;
using pure.ticker;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class EscapeGroup_Dll : MonoBehaviour
    {
        public bool TryGetEscapePosition(Vector3 awayfrom, float minDistance, out Vector3 pos)
        {
            pos = Vector3.zero;
            // With no areas configured there is nothing to pick.
            if (this.areas.Length == 0)
                return false;
            // The pooled list is returned when the using block ends.
            using (var list = new RecycleListVO<EventArea_Dll>())
            {
                var buffer = list.list;
                foreach (var area in this.areas)
                {
                    // Squared distances are compared. Example: minDistance 10 keeps areas whose
                    // center is at least 100 squared units away.
                    if ((area.GetCenter() - awayfrom).sqrMagnitude >= minDistance.Sqr())
                        buffer.Add(area);
                }

                var ret = false;
                if (buffer.Count > 0)
                {
                    // Each qualifying area is equally likely, whatever its size.
                    var rand = GameTicker.systemRandom.Next(0, buffer.Count);
                    var area = buffer[rand];
                    pos = area.GetRandomPosition();
                    ret = true;
                }

                return ret;
            }
        }

        public EventArea_Dll[] areas = new EventArea_Dll[0];
    }
}
