namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Select mask that singulates the tag a read, write or other tag command works on: bank,
    /// bit address, mask bit length and mask. Without a mask the command acts on the first tag that
    /// answers.
    /// </summary>
    public class NurRWSingulationBlock
    {
        /// <summary>
        /// Command flag bit that tells a singulation block follows in the payload.
        /// </summary>
        public const int SINGULATED_FLAG = 0x02;

        private readonly byte mBank;
        private readonly uint mAddress;
        private readonly int mMaskBitLength;
        private readonly byte[] mMask;

        /// <summary>
        /// Empty block: no singulation.
        /// </summary>
        public NurRWSingulationBlock()
        {
        }

        /// <param name="bank">Select memory bank.</param>
        /// <param name="address">Select bit address in the bank.</param>
        /// <param name="maskBitLength">Mask length in bits; 0 means no singulation.</param>
        /// <param name="mask">Mask data, at least (maskBitLength + 7) / 8 bytes.</param>
        public NurRWSingulationBlock(byte bank, uint address, int maskBitLength, byte[] mask)
        {
            mBank = bank;
            mAddress = address;
            mMaskBitLength = maskBitLength;
            mMask = mask;
        }

        /// <summary>
        /// Flag bits to merge into the command's flag byte.
        /// </summary>
        public int Flags
        {
            get { return (mMaskBitLength > 0) ? SINGULATED_FLAG : 0; }
        }

        /// <summary>
        /// Writes the header that tag access commands start with: the flag byte (0x01 when
        /// secured, with this block's flags), the password, then this block.
        /// </summary>
        /// <returns>The new absolute offset.</returns>
        public int SerializeWithPassword(byte[] data, int offset, bool secured, uint passwd)
        {
            offset += NurPacket.PacketByte(data, offset, Flags | (secured ? 0x01 : 0));
            offset += NurPacket.PacketDword(data, offset, passwd);
            return Serialize(data, offset);
        }

        /// <summary>
        /// Writes bank, address, mask bit length (word) and mask bytes when a mask is set.
        /// </summary>
        /// <returns>The new absolute offset.</returns>
        public int Serialize(byte[] data, int offset)
        {
            if (Flags == 0)
                return offset;

            offset += NurPacket.PacketByte(data, offset, mBank);
            offset += NurPacket.PacketDword(data, offset, mAddress);
            offset += NurPacket.PacketWord(data, offset, mMaskBitLength);
            offset += NurPacket.PacketBytes(data, offset, mMask, NurApi.BitLenToByteLen(mMaskBitLength));
            return offset;
        }
    }
}
