/*
 * Bit flags choosing which parts of a prefab apply; they combine by OR, e.g. WALLS | DOORS is
 * 0x06.
 */
using System;

namespace Solrelix
{
    [Flags]
    public enum PrefabComponents
    {
        OBJECTS     = 0x01,
        WALLS       = 0x02,
        DOORS       = 0x04,
        FLOORS      = 0x08,
        ROOMS       = 0x10,
    }
}
