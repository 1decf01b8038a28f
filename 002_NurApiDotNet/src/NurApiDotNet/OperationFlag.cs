/*
 * Each value is a single bit from 0x1 to 0x20000, and bits 0x4 through 0x800 are left unused.
 */
namespace NurApiDotNet
{
    public enum OperationFlag
    {
        HopEvents = 0x1,
        InventoryStreamZeros = 0x2,
        TuneEvent = 0x1000,
        ExactBLF = 0x2000,
        TagPhase = 0x4000,
        NxpBid = 0x8000,
        IrMemOverrun = 0x10000,
        PhaseDiff = 0x20000,
    }
}
