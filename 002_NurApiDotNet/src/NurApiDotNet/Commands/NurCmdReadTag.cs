using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NURAPI ReadTag command: reads words of one memory bank from the tag picked by the select
    /// mask (or from the first tag that answers when no mask is given).
    /// </summary>
    public class NurCmdReadTag : NurCmdWithResp<byte[]>
    {
        public const int CMD = 0x33;    /* NUR_CMD_READ */

        /// <summary>
        /// Largest byte count one read takes: 255 words.
        /// </summary>
        public const int MAX_BYTE_COUNT = 510;

        private uint mPasswd;
        private bool mSecured;
        private NurRWSingulationBlock mSb;
        private byte mRdBank;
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
        /// Create ReadTag command.
        /// </summary>
        /// <param name="passwd">Access password, used when secured is true.</param>
        /// <param name="secured">True to open the tag's secured state with passwd first.</param>
        /// <param name="sBank">Select memory bank</param>
        /// <param name="sAddress">Select bit address</param>
        /// <param name="sMaskBitLength">Select mask length in bits; 0 for no singulation</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="rdBank">Memory bank to read</param>
        /// <param name="rdAddress">Word address to read from</param>
        /// <param name="rdByteCount">Bytes to read (0 to MAX_BYTE_COUNT); 0 reads the rest of the bank from rdAddress.</param>
        public NurCmdReadTag(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            byte rdBank, uint rdAddress, int rdByteCount) :
            base(CMD, 0, 18 + NurApi.BitLenToByteLen(sMaskBitLength))
        {
            if (rdByteCount < 0 || rdByteCount > MAX_BYTE_COUNT)
                throw new NurApiInvalidParameterException("Read byte count out of range", "NurCmdReadTag");

            mPasswd = passwd;
            mSecured = secured;
            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
            mRdBank = rdBank;
            mRdAddress = rdAddress;
            mRdByteCount = rdByteCount;
        }

        /// <summary>
        /// Serialize payload: flags (0x01 secured | singulation flags), password, singulation
        /// block, bank, word address and word count (0 = to the end of the bank).
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int startPos = offset;

            offset = mSb.SerializeWithPassword(data, offset, mSecured, mPasswd);

            offset += PacketByte(data, offset, mRdBank);
            offset += PacketDword(data, offset, mRdAddress);
            // An odd byte count reads its last word whole; the extra byte is dropped on reply.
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
            mResp = ReadBytes(data, offset, dataLen, mRdByteCount);
        }

        /// <summary>
        /// The bytes asked for from a read reply of dataLen bytes at offset: all of them when
        /// byteCount is 0, otherwise at most byteCount.
        /// </summary>
        internal static byte[] ReadBytes(byte[] data, int offset, int dataLen, int byteCount)
        {
            int count = (byteCount > 0 && byteCount < dataLen) ? byteCount : dataLen;
            byte[] bytes = new byte[count];
            System.Array.Copy(data, offset, bytes, 0, count);
            return bytes;
        }
    }
}
