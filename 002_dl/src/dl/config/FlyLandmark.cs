/*
 * Declares an empty MonoBehaviour component with no fields or behavior of its own.
 */
using UnityEngine;
using game.manager;

namespace dl.config
{
    public sealed class FlyLandmark : MonoBehaviour
    {
    }
}
