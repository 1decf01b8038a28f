/*
 * Each memory area is a single bit, so areas combine; EPC|TID is 6.
 */
using System;

namespace NurApiDotNet
{
    [Flags]
    public enum LockMemoryMask
    {
        UserMem = 1,
        TID = 2,
        EPC = 4,
        AccessPwdMem = 8,
        KillPwdMem = 16,
    }
}
