/*
 * Although marked Flags, PermaLock (3) equals PermaWrite (1) OR Secured (2).
 */
using System;

namespace NurApiDotNet
{
    [Flags]
    public enum LockAction
    {
        Open = 0,
        PermaWrite = 1,
        Secured = 2,
        PermaLock = 3,
    }
}
