// Stand-in reader (not part of the product): reader information and settings commands.
using System;
using System.Text;
using NurApiDotNet.Commands;

namespace StandIn
{
    public partial class StandInReader
    {
        /// <summary>
        /// MCU architecture this stand-in reports.
        /// </summary>
        public const uint MCU_ARCH = 0x00020003;

        public string Mode = "A";
        public string FwInfo = "NAME=Stand-in reader;FWVER=1.0.0;SERIAL=SI000001";

        // Module setup fields by flag bit (0..30), each kept as its wire bytes.
        private static readonly int[] SetupWidths =
            { 4, 1, 1, 1, 1, 1, 1, 1, 1, 2, 2, 1, 4, 1, 1, 2, 2, 2, 2, 2, 2, 2, 2, 4, 4, 4, 2, 32, 1, 1, 2 };
        private readonly byte[][] mSetup = new byte[SetupWidths.Length][];

        private byte[] mInvReadConfig = new byte[8];

        // GPIO 0..7: enabled, type, edge, action; and the pin state.
        private readonly byte[][] mGpio = new byte[8][];
        private readonly bool[] mGpioState = new bool[8];

        private void RegisterInfo()
        {
            for (int i = 0; i < mSetup.Length; i++)
                mSetup[i] = new byte[SetupWidths[i]];
            mSetup[0] = new byte[] { 0x00, 0x71, 0x02, 0x00 }; // 160000 Hz link frequency
            for (int i = 0; i < mGpio.Length; i++)
                mGpio[i] = new byte[4];

            mHandlers[NurCmdGetMode.CMD] = r => Answer.Ok(Encoding.ASCII.GetBytes(Mode));
            mHandlers[NurCmdGetFwInfo.CMD] = r => Answer.Ok(Encoding.ASCII.GetBytes(FwInfo));
            // These numbers are fixed in this stub, while a real module reports its own memory
            // layout, application CRC and sizes.
            mHandlers[NurCmdGetSystem.CMD] = r =>
            {
                // Boot loader, application, vectors, app size, app CRC, flash, SRAM, stack top,
                // settings address and size, stack usage, used SRAM, tag buffer size.
                uint[] values = { 0x0, 0x8000, 0x8000, 0x30000, 0x1234ABCD, 0x80000, 0x10000, 0x20010000,
                    0x7F000, 0x800, 0x400, 0xC000, 2048 };
                Packet p = new Packet();
                foreach (uint v in values)
                    p.Dword(v);
                return Answer.Ok(p);
            };
            mHandlers[NurCmdMCUArch.CMD] = r =>
            {
                uint required = r.Dword();
                return new Answer
                {
                    Status = (required == MCU_ARCH) ? 0 : STATUS_MISMATCH,
                    Payload = new Packet().Dword(MCU_ARCH).ToArray()
                };
            };
            // The Ethernet settings answered here are fixed, while a real module answers with its
            // own configuration.
            mHandlers[NurCmdGetEthConfig.CMD] = r =>
            {
                byte[] title = Encoding.ASCII.GetBytes("Stand-in");
                return Answer.Ok(new Packet().Byte(title.Length).Bytes(title).Dword(1)
                    .Bytes(new byte[] { 127, 0, 0, 1 }).Bytes(new byte[] { 255, 0, 0, 0 }).Bytes(new byte[] { 127, 0, 0, 1 })
                    .Byte(0).Bytes(new byte[] { 127, 0, 0, 1 }).Bytes(new byte[] { 0x02, 0, 0, 0, 0, 1 })
                    .Dword(4333).Byte(0).Bytes(new byte[4]).Dword(0).Bytes(new byte[8]));
            };
            mHandlers[NurCmdLoadSetup.CMD] = LoadSetup;
            mHandlers[NurCmdInvReadConfig.CMD] = r =>
            {
                if (r.Remaining == 1)
                    mInvReadConfig[0] = (byte)r.Byte();
                else if (r.Remaining > 0)
                    mInvReadConfig = r.Bytes(8);
                return Answer.Ok(mInvReadConfig);
            };
            mHandlers[NurCmdGPIOConfig.CMD] = r =>
            {
                int flags = 0xFF;
                if (r.Remaining > 0)
                {
                    flags = r.Byte();
                    for (int i = 0; i < 8; i++)
                        if ((flags & (1 << i)) != 0)
                            mGpio[i] = r.Bytes(4);
                }
                Packet p = new Packet().Byte(flags);
                for (int i = 0; i < 8; i++)
                    if ((flags & (1 << i)) != 0)
                        p.Bytes(mGpio[i]);
                return Answer.Ok(p);
            };
            mHandlers[NurCmdGetGPIO.CMD] = r =>
            {
                int flags = r.Byte();
                int index = 0;
                while (index < 8 && (flags & (1 << index)) == 0)
                    index++;
                if (index == 8)
                    return Answer.Error(STATUS_INVALID_PARAMETER);
                return Answer.Ok(new Packet().Byte(flags).Byte(index).Byte(mGpio[index][0])
                    .Byte(mGpio[index][1]).Byte(mGpioState[index] ? 1 : 0));
            };
        }

        /// <summary>
        /// An empty request reads every setup field; flags alone read the flagged fields; flags
        /// with values write them. The reply carries the flags and the (new) values.
        /// </summary>
        private Answer LoadSetup(Request r)
        {
            int flags = 0x7FFFFFFF;
            if (r.Remaining > 0)
            {
                flags = (int)r.Dword();
                if (r.Remaining > 0)
                {
                    for (int i = 0; i < SetupWidths.Length; i++)
                        if ((flags & (1 << i)) != 0)
                            mSetup[i] = r.Bytes(SetupWidths[i]);
                }
            }
            Packet p = new Packet().Dword((uint)flags);
            for (int i = 0; i < SetupWidths.Length; i++)
                if ((flags & (1 << i)) != 0)
                    p.Bytes(mSetup[i]);
            return Answer.Ok(p);
        }
    }
}
