/*
 * Bit flags choosing which obstacles count as impassable; members are combined with bitwise OR.
 */
using System;

namespace ZombieApocalypse
{
    [Flags]
    public enum ImpassableOptions
    {
        CheckStationaryCharacters = 1 << 0,
        CheckMovingCharacters = 1 << 1,
        CheckOpenGates = 1 << 2,
        DontOpenOurGates = 1 << 3,
        IgnoreFlammableDefences = 1 << 4,
        IgnoreExplodableDefences = 1 << 5,
        CheckCrops = 1 << 6,

        /// <summary>
        /// IgnoreCharacters is 0 with no bits set, so it cannot be tested as a flag.
        /// </summary>
        IgnoreCharacters = 0,

        CheckAllCharacters = (CheckStationaryCharacters | CheckMovingCharacters),
    }
}
