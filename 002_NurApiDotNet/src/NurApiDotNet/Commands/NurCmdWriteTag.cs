using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NURAPI WriteTag command: writes whole words to one memory bank of the tag picked by the
    /// select mask (or of the first tag that answers when no mask is given).
    /// </summary>
    public class NurCmdWriteTag : NurCmd
    {
        public const int CMD = 0x34;    /* NUR_CMD_WRITE */

        /// <summary>
        /// Largest byte count one write takes: 255 words.
        /// </summary>
        public const int MAX_BYTE_COUNT = 510;

        private uint mPasswd;
        private bool mSecured;
        private NurRWSingulationBlock mSb;
        private byte mWrBank;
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
        /// Create WriteTag command.
        /// </summary>
        /// <param name="passwd">Access password, used when secured is true.</param>
        /// <param name="secured">True to open the tag's secured state with passwd first.</param>
        /// <param name="sBank">Select memory bank</param>
        /// <param name="sAddress">Select bit address</param>
        /// <param name="sMaskBitLength">Select mask length in bits; 0 for no singulation</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="wrBank">Memory bank to write</param>
        /// <param name="wrAddress">Word address to write at</param>
        /// <param name="wrByteCount">Bytes to write: whole words, 2 to MAX_BYTE_COUNT</param>
        /// <param name="wrBuffer">Data, from index 0; at least wrByteCount bytes</param>
        public NurCmdWriteTag(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            byte wrBank, uint wrAddress, int wrByteCount, byte[] wrBuffer) :
            this(CMD, 0, passwd, secured, sBank, sAddress, sMaskBitLength, sMask, wrBank, wrAddress, wrByteCount, wrBuffer)
        {
        }

        /// <summary>
        /// Write command with the given code; extraSize bytes follow the data in the payload.
        /// </summary>
        protected NurCmdWriteTag(int cmd, int extraSize, uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            byte wrBank, uint wrAddress, int wrByteCount, byte[] wrBuffer) :
            base(cmd, 0, 18 + NurApi.BitLenToByteLen(sMaskBitLength) + System.Math.Max(wrByteCount, 0) + extraSize)
        {
            CheckWriteData(wrBuffer, wrByteCount, GetType().Name);

            mPasswd = passwd;
            mSecured = secured;
            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
            mWrBank = wrBank;
            mWrAddress = wrAddress;
            mWrByteCount = wrByteCount;
            mWrBuffer = wrBuffer;
        }

        /// <summary>
        /// Checks that wrBuffer holds wrByteCount bytes of whole words, 2 to MAX_BYTE_COUNT.
        /// </summary>
        internal static void CheckWriteData(byte[] wrBuffer, int wrByteCount, string source)
        {
            if (wrBuffer == null)
                throw new NurApiInvalidParameterException("Write buffer is NULL", source);
            if (wrByteCount < 2 || wrByteCount > MAX_BYTE_COUNT || (wrByteCount % 2) != 0 || wrByteCount > wrBuffer.Length)
                throw new NurApiInvalidParameterException("Write byte count must be whole words within the buffer", source);
        }

        /// <summary>
        /// Serialize payload: flags (0x01 secured | singulation flags), password, singulation
        /// block, bank, word address, word count and the data words, most significant byte first.
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int startPos = offset;

            offset = mSb.SerializeWithPassword(data, offset, mSecured, mPasswd);

            offset += PacketByte(data, offset, mWrBank);
            offset += PacketDword(data, offset, mWrAddress);
            offset += PacketByte(data, offset, mWrByteCount / 2);
            offset += PacketBytes(data, offset, mWrBuffer, mWrByteCount);

            return offset - startPos;
        }
    }
}
