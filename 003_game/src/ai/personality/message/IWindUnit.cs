/*
 * Contract for a unit that exposes a two-dimensional wind vector.
 */
using UnityEngine;

namespace game.ai.personality.message
{
    public interface IWindUnit
    {
        Vector2 wind { get; }
    }
}
