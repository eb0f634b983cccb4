/*
 * Plays the "fade" Animation clip on listed objects: on all of them when this component is
 * disabled, and only on name-matched ones when a 2D trigger collider enters.
 */
using UnityEngine;

namespace dl
{
    public class OnlineAwardFade:MonoBehaviour
    {
        public GameObject[] list;

        private void OnDisable()
        {
            foreach (var entry in list)
            {
                entry.GetComponent<Animation>().Play("fade");
            }
            Debug.Log("on disable");
        }

        private void OnTriggerEnter2D(Collider2D col)
        {
            foreach (var entry in list)
            {
                // Matching compares GameObject names only, so every entry sharing the collider's
                // name fades.
                if (entry.name != col.gameObject.name)
                {
                    continue;
                }
                entry.GetComponent<Animation>().Play("fade");
            }
        }
    }
}
