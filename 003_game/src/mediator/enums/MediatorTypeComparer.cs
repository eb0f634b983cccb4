/*
 * Compares MediatorType values directly and hashes them by their integer value, for use as a
 * dictionary or set comparer.
 */
using System.Collections.Generic;
using game.scene;

namespace game.mediator.enums
{
  public class MediatorTypeComparer : IEqualityComparer<MediatorType>
  {
    public bool Equals(MediatorType x, MediatorType y) { return x == y; }
    public int GetHashCode(MediatorType obj) { return (int)obj; }
  }
}
