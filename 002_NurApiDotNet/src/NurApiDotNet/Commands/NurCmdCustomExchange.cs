using System;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Custom exchange: sends the given bits to a tag and returns its reply bits.
    /// </summary>
    public class NurCmdCustomExchange : NurCmdWithResp<NurApi.CustomExchangeResponse>
    {
        public const int CMD = (int)NUR_CMD.NUR_CMD_CUSTOMEXCHANGE;

        /// <summary>
        /// Longest transmission or reply in bits.
        /// </summary>
        public const int MAX_BITS = 1024;

        // Exchange flag bits, in the order of the CustomExchangeParams flags.
        public const int CXF_ASWRITE = 0x0001;
        public const int CXF_APPENDHANDLE = 0x0002;
        public const int CXF_XORRN16 = 0x0004;
        public const int CXF_TXONLY = 0x0008;
        public const int CXF_NOTXCRC = 0x0010;
        public const int CXF_NORXCRC = 0x0020;
        public const int CXF_TXCRC5 = 0x0040;
        public const int CXF_RXLENUNKNOWN = 0x0080;
        public const int CXF_RXSTRIPHANDLE = 0x0100;

        private uint mPasswd;
        private bool mSecured;
        private NurRWSingulationBlock mSb;
        private NurApi.CustomExchangeParams mParams;
        private NurApi.CustomExchangeResponse mResp;

        public override int GetTimeout()
        {
            if (timeout == null)
                return mOwner.CommLongTimeoutMilliSec;
            else
                return timeout.Value;
        }

        public override NurApi.CustomExchangeResponse GetResponse()
        {
            return mResp;
        }

        /// <summary>
        /// Exchange with the tag that matches the select mask.
        /// </summary>
        /// <param name="passwd">Access password.</param>
        /// <param name="secured">Use secured (password) access.</param>
        /// <param name="sBank">Select mask bank.</param>
        /// <param name="sAddress">Select mask bit address.</param>
        /// <param name="sMaskBitLength">Select mask length in bits.</param>
        /// <param name="sMask">Select mask.</param>
        /// <param name="cxcParams">Bits to send and how the reply is taken.</param>
        public NurCmdCustomExchange(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            NurApi.CustomExchangeParams cxcParams) :
            base(CMD, 0, 22 + NurApi.BitLenToByteLen(sMaskBitLength) + TxByteCount(cxcParams))
        {
            mPasswd = passwd;
            mSecured = secured;
            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
            mParams = cxcParams;
        }

        /// <summary>
        /// Exchange with the first tag that answers.
        /// </summary>
        /// <param name="passwd">Access password.</param>
        /// <param name="secured">Use secured (password) access.</param>
        /// <param name="cxcParams">Bits to send and how the reply is taken.</param>
        public NurCmdCustomExchange(uint passwd, bool secured, NurApi.CustomExchangeParams cxcParams) :
            base(CMD, 0, 15 + TxByteCount(cxcParams))
        {
            mPasswd = passwd;
            mSecured = secured;
            mSb = new NurRWSingulationBlock();
            mParams = cxcParams;
        }

        /// <summary>
        /// Returns the number of bytes that hold the bits to send.
        /// </summary>
        private static int TxByteCount(NurApi.CustomExchangeParams p)
        {
            return NurApi.BitLenToByteLen(p.txLen);
        }

        private int ExchangeFlags()
        {
            int flags = 0;
            if (mParams.asWrite != 0) flags |= CXF_ASWRITE;
            if (mParams.appendHandle != 0) flags |= CXF_APPENDHANDLE;
            if (mParams.xorRN16 != 0) flags |= CXF_XORRN16;
            if (mParams.txOnly != 0) flags |= CXF_TXONLY;
            if (mParams.noTxCRC != 0) flags |= CXF_NOTXCRC;
            if (mParams.noRxCRC != 0) flags |= CXF_NORXCRC;
            if (mParams.txCRC5 != 0) flags |= CXF_TXCRC5;
            if (mParams.rxLenUnknown != 0) flags |= CXF_RXLENUNKNOWN;
            if (mParams.rxStripHandle != 0) flags |= CXF_RXSTRIPHANDLE;
            return flags;
        }

        /// <summary>
        /// Serialize payload: flags, access password, singulation block, TX length and RX length
        /// in bits (words), RX timeout (dword), exchange flags (word, CXF_*), then the bits to send.
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int pos = offset;

            pos = mSb.SerializeWithPassword(data, pos, mSecured, mPasswd);
            pos += PacketWord(data, pos, mParams.txLen);
            pos += PacketWord(data, pos, mParams.rxLen);
            pos += PacketDword(data, pos, mParams.rxTimeout);
            pos += PacketWord(data, pos, ExchangeFlags());
            pos += PacketBytes(data, pos, mParams.bitBuffer, NurApi.BitLenToByteLen(mParams.txLen));

            return pos - offset;
        }

        /// <summary>
        /// Reply: length in bits (word), then the reply bits.
        /// </summary>
        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status != NurApi.SUCCESS)
                return;
            mResp = new NurApi.CustomExchangeResponse();
            mResp.bitLength = NurPacket.BytesToWord(data, offset);
            mResp.tagBytes = new byte[NurApi.BitLenToByteLen(mResp.bitLength)];
            Array.Copy(data, offset + 2, mResp.tagBytes, 0, mResp.tagBytes.Length);
        }
    }
}
