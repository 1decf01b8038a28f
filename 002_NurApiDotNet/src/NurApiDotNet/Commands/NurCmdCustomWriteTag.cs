using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NURAPI custom WriteTag command: writes tag memory with a write command whose opcode and
    /// bank field widths the caller gives, for tags whose write differs from the Gen2 Write.
    /// </summary>
    public class NurCmdCustomWriteTag : NurCmd
    {
        public const int CMD = 0x3D;    /* NUR_CMD_CUSTWRITE */

        private int mWrCmd;
        private int mCmdBits;
        private byte mWrBank;
        private int mBankBits;
        private uint mPasswd;
        private bool mSecured;
        private NurRWSingulationBlock mSb;
        private uint mWrAddress;
        private int mWrByteCount;
        private byte[] mWrBuffer;

        public override int GetTimeout()
        {
            if (timeout == null)
                return mOwner.CommLongTimeoutMilliSec;
            else
                return timeout.Value;
        }

        /// <summary>
        /// Create custom WriteTag command.
        /// </summary>
        /// <param name="wrCmd">Opcode of the custom write command</param>
        /// <param name="cmdBits">How many bits the opcode takes, 1 to 32</param>
        /// <param name="wrBank">Write memory bank</param>
        /// <param name="bankBits">How many bits the bank field takes, 0 to 8</param>
        /// <param name="passwd">Access password, used when secured is true.</param>
        /// <param name="secured">True to open the tag's secured state with passwd first.</param>
        /// <param name="sBank">Select memory bank</param>
        /// <param name="sAddress">Select bit address</param>
        /// <param name="sMaskBitLength">Select mask length in bits; 0 for no singulation</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="wrAddress">Word address to write at</param>
        /// <param name="wrByteCount">Bytes to write: whole words, 2 to NurCmdWriteTag.MAX_BYTE_COUNT</param>
        /// <param name="wrBuffer">Data, from index 0; at least wrByteCount bytes</param>
        public NurCmdCustomWriteTag(int wrCmd, int cmdBits, byte wrBank, int bankBits, uint passwd, bool secured,
            byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, uint wrAddress, int wrByteCount, byte[] wrBuffer) :
            base(CMD, 0, 24 + NurApi.BitLenToByteLen(sMaskBitLength) + System.Math.Max(wrByteCount, 0))
        {
            if (cmdBits < 1 || cmdBits > 32 || bankBits < 0 || bankBits > 8)
                throw new NurApiInvalidParameterException("Command or bank bit count out of range", "NurCmdCustomWriteTag");
            NurCmdWriteTag.CheckWriteData(wrBuffer, wrByteCount, "NurCmdCustomWriteTag");

            mWrCmd = wrCmd;
            mCmdBits = cmdBits;
            mWrBank = wrBank;
            mBankBits = bankBits;
            mPasswd = passwd;
            mSecured = secured;
            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
            mWrAddress = wrAddress;
            mWrByteCount = wrByteCount;
            mWrBuffer = wrBuffer;
        }

        /// <summary>
        /// Serialize payload: flags (0x01 secured | singulation flags), password, singulation
        /// block, opcode (dword), opcode bits, bank, bank bits, word address, word count and the
        /// data words, most significant byte first.
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int startPos = offset;

            offset = mSb.SerializeWithPassword(data, offset, mSecured, mPasswd);

            offset += PacketDword(data, offset, mWrCmd);
            offset += PacketByte(data, offset, mCmdBits);
            offset += PacketByte(data, offset, mWrBank);
            offset += PacketByte(data, offset, mBankBits);
            offset += PacketDword(data, offset, mWrAddress);
            offset += PacketByte(data, offset, mWrByteCount / 2);
            offset += PacketBytes(data, offset, mWrBuffer, mWrByteCount);

            return offset - startPos;
        }
    }
}
