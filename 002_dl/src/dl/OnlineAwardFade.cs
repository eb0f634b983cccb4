using UnityEngine;

namespace dl
{
    public class OnlineAwardFade:MonoBehaviour
    {
        public GameObject[] list;

        /// <summary>
        /// Every entry needs an Animation with a clip named fade; otherwise GetComponent returns
        /// null and Play throws.
        /// </summary>
        private void OnDisable()
        {
            foreach (var gameObject in list)
            {
                gameObject.GetComponent<Animation>().Play("fade");
            }
            Debug.Log("on disable");
        }

        /// <summary>
        /// Matches by name, not by reference, so every entry sharing the collider's name fades.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D col)
        {
            foreach (var gameObject in list)
            {
                if (gameObject.name != col.gameObject.name)
                {
                    continue;
                }
                gameObject.GetComponent<Animation>().Play("fade");
            }
        }
    }
}
