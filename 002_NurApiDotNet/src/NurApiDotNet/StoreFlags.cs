/*
 * ALL (15) is RF, GPIO, BAUDRATE and OPFLAGS combined: 1+2+4+8.
 */
using System;

namespace NurApiDotNet
{
    [Flags]
    public enum StoreFlags
    {
        RF = 1,
        GPIO = 2,
        BAUDRATE = 4,
        OPFLAGS = 8,
        ALL = 15,
    }
}
