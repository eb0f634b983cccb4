/*
 * Keeps a bit mask of InvalidateType flags. It is a struct, so Add, Remove or Clear on a copy
 * leaves the original unchanged.
 */
namespace pure.utils.task
{
    public struct InvalidateCache
    {
        private InvalidateType _mask;

        public InvalidateCache(InvalidateType val = InvalidateType.Nothing)
        {
            _mask = val;
        }

        public void Add(InvalidateType property = InvalidateType.All)
        {
            _mask |= property;
        }

        /// <summary>
        /// True if either argument shares a bit with the mask.
        /// </summary>
        public bool Contains(InvalidateType property, InvalidateType args)
        {
            return Contains(property) || Contains(args);
        }

        public void Remove(InvalidateType property)
        {
            _mask &= ~property;
        }

        /// <summary>
        /// Any overlap counts. For example, with the mask A|B, Contains(B|C) is true.
        /// </summary>
        public bool Contains(InvalidateType property)
        {
            return (_mask & property) != 0;
        }

        public bool Empty()
        {
            return _mask == InvalidateType.Nothing;
        }

        public void Clear()
        {
            _mask = InvalidateType.Nothing;
        }

        public override string ToString()
        {
            return _mask.ToString();
        }
    }
}
