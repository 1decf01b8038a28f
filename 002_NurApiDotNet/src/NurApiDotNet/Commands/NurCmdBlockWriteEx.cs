namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NURAPI BlockWrite command with a block size: the words are sent to the tag with BlockWrite
    /// in blocks of blSize words. When a block is refused, the blocks before it stay written.
    /// </summary>
    public class NurCmdBlockWriteEx : NurCmdWriteTag
    {
        public new const int CMD = 0x42;    /* NUR_CMD_BLWRITE_EX */

        private byte mBlSize;

        /// <summary>
        /// Create BlockWriteEx command; the arguments are those of NurCmdWriteTag and the block size.
        /// </summary>
        /// <param name="blSize">Words per BlockWrite; 0 writes all data in one block.</param>
        public NurCmdBlockWriteEx(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            byte wrBank, uint wrAddress, int wrByteCount, byte[] wrBuffer, byte blSize) :
            base(CMD, 1, passwd, secured, sBank, sAddress, sMaskBitLength, sMask, wrBank, wrAddress, wrByteCount, wrBuffer)
        {
            mBlSize = blSize;
        }

        /// <summary>
        /// Serialize payload: the NurCmdWriteTag layout followed by the block size byte.
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int len = base.SerializePayload(data, offset);
            len += PacketByte(data, offset + len, mBlSize);
            return len;
        }
    }
}
