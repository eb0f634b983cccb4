/*
 * Equality comparer for ActionMode keys in hashed collections: two values match when they are
 * equal, and each value hashes to its integer value.
 */
using System.Collections.Generic;
using game.physic;

namespace game.mono.data
{
  internal class ActionModelComparer : IEqualityComparer<ActionMode>
  {
    public bool Equals(ActionMode x, ActionMode y)
    {
      return x == y;
    }

    public int GetHashCode(ActionMode obj)
    {
      return (int)obj;
    }
  }
}
