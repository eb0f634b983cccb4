/*
 * An empty MonoBehaviour that declares no fields and no Unity message methods.
 */
using UnityEngine;

namespace mono.boss
{
    public class LocalBoss_Handler:MonoBehaviour
    {
        
    }
}
