using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NURAPI custom ReadTag command: reads tag memory with a read command whose opcode and bank
    /// field widths the caller gives, for tags whose read differs from the Gen2 Read.
    /// </summary>
    public class NurCmdCustomReadTag : NurCmdWithResp<byte[]>
    {
        public const int CMD = 0x3C;    /* NUR_CMD_CUSTREAD */

        private int mRdCmd;
        private byte mCmdBits;
        private byte mRdBank;
        private byte mBankBits;
        private uint mPasswd;
        private bool mSecured;
        private NurRWSingulationBlock mSb;
        private uint mRdAddress;
        private int mRdByteCount;
        private byte[] mResp;

        public override int GetTimeout()
        {
            if (timeout == null)
                return mOwner.CommLongTimeoutMilliSec;
            else
                return timeout.Value;
        }

        public override byte[] GetResponse()
        {
            return mResp;
        }

        /// <summary>
        /// Create custom ReadTag command.
        /// </summary>
        /// <param name="rdCmd">Opcode of the custom read command</param>
        /// <param name="cmdBits">How many bits the opcode takes, 1 to 32</param>
        /// <param name="rdBank">Read memory bank</param>
        /// <param name="bankBits">How many bits the bank field takes, 0 to 8</param>
        /// <param name="passwd">Access password, used when secured is true.</param>
        /// <param name="secured">True to open the tag's secured state with passwd first.</param>
        /// <param name="sBank">Select memory bank</param>
        /// <param name="sAddress">Select bit address</param>
        /// <param name="sMaskBitLength">Select mask length in bits; 0 for no singulation</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="rdAddress">Word address to read from</param>
        /// <param name="rdByteCount">Bytes to read, 0 to NurCmdReadTag.MAX_BYTE_COUNT</param>
        public NurCmdCustomReadTag(int rdCmd, byte cmdBits, byte rdBank, byte bankBits, uint passwd, bool secured,
            byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, uint rdAddress, int rdByteCount) :
            base(CMD, 0, 24 + NurApi.BitLenToByteLen(sMaskBitLength))
        {
            if (cmdBits < 1 || cmdBits > 32 || bankBits > 8)
                throw new NurApiInvalidParameterException("Command or bank bit count out of range", "NurCmdCustomReadTag");
            if (rdByteCount < 0 || rdByteCount > NurCmdReadTag.MAX_BYTE_COUNT)
                throw new NurApiInvalidParameterException("Read byte count out of range", "NurCmdCustomReadTag");

            mRdCmd = rdCmd;
            mCmdBits = cmdBits;
            mRdBank = rdBank;
            mBankBits = bankBits;
            mPasswd = passwd;
            mSecured = secured;
            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
            mRdAddress = rdAddress;
            mRdByteCount = rdByteCount;
        }

        /// <summary>
        /// Serialize payload: flags (0x01 secured | singulation flags), password, singulation
        /// block, opcode (dword), opcode bits, bank, bank bits, word address and word count.
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int startPos = offset;

            offset = mSb.SerializeWithPassword(data, offset, mSecured, mPasswd);

            offset += PacketDword(data, offset, mRdCmd);
            offset += PacketByte(data, offset, mCmdBits);
            offset += PacketByte(data, offset, mRdBank);
            offset += PacketByte(data, offset, mBankBits);
            offset += PacketDword(data, offset, mRdAddress);
            offset += PacketByte(data, offset, (mRdByteCount + 1) / 2);

            return offset - startPos;
        }

        /// <summary>
        /// The reply holds the words read, each most significant byte first.
        /// </summary>
        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status != NurApi.SUCCESS)
                return;
            mResp = NurCmdReadTag.ReadBytes(data, offset, dataLen, mRdByteCount);
        }
    }
}
