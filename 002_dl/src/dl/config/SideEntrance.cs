/*
 * Declares an empty MonoBehaviour component with no members of its own.
 */
using UnityEngine;

namespace dl.config
{
    public sealed class SideEntrance : MonoBehaviour{}
}
