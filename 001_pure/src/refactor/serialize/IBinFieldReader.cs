/*
 * Contract for reading one object from a byte reader, with a list of strings (strigPool) passed
 * alongside.
 */
using System.Collections.Generic;

namespace pure.refactor.serialize
{
    public interface IBinFieldReader
    {
        object ReadObject(IByteReader ba, IList<string> strigPool);
    }
}
