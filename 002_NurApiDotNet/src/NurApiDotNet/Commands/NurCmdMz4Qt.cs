/*
 * Builds command 0x53, which reads or writes Monza 4 QT settings on a tag chosen by a singulation
 * block and password. The write constructor stores the reduce and public-memory choices. The read
 * constructor leaves mWrite false, so SerializePayload omits the write word and only
 * DeserializePayload fills a response. The payload is a flags byte, the password, the singulation
 * block, a control byte, a zero byte and, for writes, a 16-bit word of QT bits.
 */
namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NURAPI Monza 4 QT read/write command.
    /// </summary>
    public class NurCmdMz4Qt : NurCmdWithResp<NurCmdMz4Qt.NurRespMonzaQT>
    {
        /** M4QT Monza4QtCmd - Monza 4 QT settings command. */
        public const int CMD = 0x53;

        private uint mPasswd;
        private bool mWrite;
        private bool mReduce;
        private bool mPubMem;
        private NurRespMonzaQT mResp;
        private NurRWSingulationBlock mSb;

        // WriteFlags bitflags for writing
        private const int QT_MEM = 0x4000; // 0x4000: QT_MEM;
        private const int QT_SR = 0x8000; // 0x8000: QT_SR;


        public override int GetTimeout()
        {
            if (timeout == null)
                return mOwner.CommLongTimeoutMilliSec;
            else
                return timeout.Value;
        }

        public override NurRespMonzaQT GetResponse()
        {
            return mResp;
        }

        /// <summary>
        /// Write form: reduce maps to QT_SR and pubMem to QT_MEM in the write word.
        /// </summary>
        public NurCmdMz4Qt(uint passwd, bool reduce, bool pubMem, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask) :
            base(CMD, 0, 17 + sMaskBitLength)
        {
            this.mPasswd = passwd;

            mWrite = true;
            mReduce = reduce;
            mPubMem = pubMem;

            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
        }

        /// <summary>
        /// Read form: no QT choices are stored, and the reply is parsed into a NurRespMonzaQT.
        /// </summary>
        public NurCmdMz4Qt(uint passwd, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask) :
            base(CMD, 0, 15 + sMaskBitLength)
        {
            this.mPasswd = passwd;

            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
        }

        /// <summary>
        /// Serialize payload.
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int startPos = offset;

            /** write data word. */
            int writeFlags = 0;

            /** Params following */
            int paramFlags = 0x01; // Msg params

            // Flag 0x01 is always set, and the singulation block's own flags are merged into the
            // same byte.
            paramFlags |= mSb.Flags;

            offset += NurPacket.PacketByte(data, offset, paramFlags);

            /** Add access password. */
            offset += NurPacket.PacketDword(data, offset, mPasswd);

            /** Serialize singulation block. */
            offset = mSb.Serialize(data, offset);

            /** Add qt control params */
            if (mWrite)
                offset += NurPacket.PacketByte(data, offset, 0x02 | 0x01);
            else
                offset += NurPacket.PacketByte(data, offset, 0x01);

            offset += NurPacket.PacketByte(data, offset, 0x00);

            if (mWrite)
            {
                // With reduce true and pubMem false the word is 0x8000; with both true it is
                // 0xC000.
                if (mReduce)
                    writeFlags |= QT_SR;

                if (mPubMem)
                    writeFlags |= QT_MEM;

                offset += NurPacket.PacketWord(data, offset, writeFlags);
            }

            return offset - startPos;
        }

        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            // Only a successful read fills the response, so GetResponse stays null after writes
            // and failures.
            if (status == NurApi.SUCCESS && !mWrite)
            {
                mResp = new NurRespMonzaQT();
                // Any nonzero byte counts as true.
                mResp.reduce = (NurPacket.BytesToByte(data, offset++) != 0x00);
                mResp.publicMemory = (NurPacket.BytesToByte(data, offset++) != 0x00);
            }
        }

        public class NurRespMonzaQT
        {
            /** Range bit. */
            public bool reduce;

            /** Memory visibility. */
            public bool publicMemory;
        }
    }
}
