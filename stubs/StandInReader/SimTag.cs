// Stand-in reader (not part of the product): one simulated tag with its four memory banks.
using System;
using NurApiDotNet;

namespace StandIn
{
    /// <summary>
    /// A simulated Gen2 tag. Memory is kept as bytes, each 16-bit word most significant byte
    /// first: bank 0 reserved (kill password words 0-1, access password words 2-3), bank 1 EPC
    /// (CRC word, PC word, EPC), bank 2 TID, bank 3 USER.
    /// </summary>
    public partial class SimTag
    {
        public byte[][] Banks = new byte[4][];
        public bool Killed;
        public sbyte Rssi = -50;
        public byte AntennaId;

        public SimTag(string epcHex, string tidHex)
        {
            Banks[0] = new byte[8];
            Banks[1] = new byte[4 + 62];
            Banks[2] = NurApi.HexStringToBin(tidHex);
            Banks[3] = new byte[64];
            Epc = NurApi.HexStringToBin(epcHex);
        }

        /// <summary>
        /// EPC as the PC word's length field gives it; setting it rewrites PC and EPC.
        /// </summary>
        public byte[] Epc
        {
            get
            {
                byte[] epc = new byte[(Banks[1][2] >> 3) * 2];
                Array.Copy(Banks[1], 4, epc, 0, epc.Length);
                return epc;
            }
            set
            {
                int words = (value.Length + 1) / 2;
                Banks[1][2] = (byte)(words << 3);
                Banks[1][3] = 0;
                Array.Clear(Banks[1], 4, Banks[1].Length - 4);
                Array.Copy(value, 0, Banks[1], 4, value.Length);
            }
        }

        /// <summary>
        /// Password at the given word address of the reserved bank (0 kill, 2 access).
        /// </summary>
        public uint Password(int wordAddress)
        {
            byte[] r = Banks[0];
            int i = wordAddress * 2;
            return (uint)((r[i] << 24) | (r[i + 1] << 16) | (r[i + 2] << 8) | r[i + 3]);
        }

        /// <summary>
        /// Tells whether bitLen bits of mask equal the bank's bits from bitAddress on.
        /// </summary>
        public bool Matches(int bank, uint bitAddress, int bitLen, byte[] mask)
        {
            if (bank > 3 || bitAddress + bitLen > Banks[bank].Length * 8)
                return false;
            for (int i = 0; i < bitLen; i++)
            {
                int bit = (int)bitAddress + i;
                int have = (Banks[bank][bit / 8] >> (7 - bit % 8)) & 1;
                int want = (mask[i / 8] >> (7 - i % 8)) & 1;
                if (have != want)
                    return false;
            }
            return true;
        }
    }
}
