/*
 * Gives each setup field one bit, from LinkFreq (0x1) to RfProfile (0x20000000), and mixes in
 * composite masks that cover several fields.
 */
using System;

namespace NurApiDotNet
{
    [Flags]
    public enum SetupFlags
    {
        LinkFreq = 0x1,
        RxDec = 0x2,
        TxLevel = 0x4,
        TxMod = 0x8,
        Region = 0x10,
        InventoryQ = 0x20,
        InventorySession = 0x40,
        InventoryRounds = 0x80,
        AntennaMask = 0x100,
        ScanSingleTimeout = 0x200,
        InventoryTimeout = 0x400,
        SelectedAntenna = 0x800,
        OperationFlags = 0x1000,
        InventoryTarget = 0x2000,
        /// <summary>
        /// 0x3FFF sets the 14 bits from LinkFreq (0x1) through InventoryTarget (0x2000) and none of
        /// the fields after them.
        /// </summary>
        MinimumSetupMask = 0x3FFF,
        InventoryEpcLen = 0x4000,
        ReadRssiFilter = 0x8000,
        WriteRssiFilter = 0x10000,
        InventoryRssiFilter = 0x20000,
        ReadTimeout = 0x40000,
        WriteTimeout = 0x80000,
        LockTimeout = 0x100000,
        Killtimeout = 0x200000,
        Autoperiod = 0x400000,
        PerAntennaPower = 0x800000,
        PerAntennaOffset = 0x1000000,
        AntennaMaskEx = 0x2000000,
        Autotune = 0x4000000,
        PerAntennaPowerEx = 0x8000000,
        RxSensitivity = 0x10000000,
        RfProfile = 0x20000000,
        /// <summary>
        /// 0x3FFFFFFF covers all 30 single-bit members from LinkFreq through RfProfile; a new field
        /// above 0x20000000 would fall outside it.
        /// </summary>
        All = 0x3FFFFFFF,
        /// <summary>
        /// 0x7FFFF covers LinkFreq through ReadTimeout (0x40000) and leaves out WriteTimeout and
        /// every later bit.
        /// </summary>
        MaskFor05W = 0x7FFFF,
    }
}
