/*
 * Flag enum where Both (3) is Server (1) | ServerLib (2), and Client is zero.
 */
using System;

namespace pure.utils.dlltools
{
    [Flags]
    public enum MonoDllTags {
        Client = 0x0000,
        Server = 0x0001,
        ServerLib = 0x0002,
        Both = 0x0003
    }
}
