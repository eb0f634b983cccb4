/*
 * Declares an empty MonoBehaviour component with no fields or behavior of its own.
 */
using game.manager;
using game.mono;
using UnityEngine;

namespace dl.config
{
    public sealed class DeathRaid : MonoBehaviour{
    }
}
