/*
 * Wraps a read delegate so that a typed field reader can also be used through the non-generic
 * IBinFieldReader interface.
 */
using System.Collections.Generic;

namespace pure.refactor.serialize
{
    public class BinFieldReader<T> : IBinFieldReader
    {
        public delegate T ReadCallBack(IByteReader ba, IList<string> stringPool);

        private readonly ReadCallBack _call;

        public BinFieldReader(ReadCallBack call)
        {
            _call = call;
        }

        public T Read(IByteReader ba, IList<string> stringPool)
        {
            return _call(ba, stringPool);
        }

        /// <summary>
        /// Calls the same delegate as Read, but returns the result as object, so a value type T is
        /// boxed.
        /// </summary>
        public object ReadObject(IByteReader ba, IList<string> stringPool)
        {
            return _call(ba, stringPool);
        }
    }
}
