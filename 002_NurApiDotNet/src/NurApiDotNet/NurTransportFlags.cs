/*
 * None (0) sets no option, and PreferAck is the bit with value 1.
 */
using System;

namespace NurApiDotNet
{
    [Flags]
    public enum NurTransportFlags
    {
        None = 0,
        PreferAck = 1,
    }
}
