/*
 * Flag enum for client side, server side, or both (value 3).
 */
using System;

namespace pure.utils.json
{
    [Flags]
    public enum JsonDataUsage {
        ClientSide = 1,
        ServerSide = 2
    }
}
