/*
 * Builds and parses a Gen2 version 2 command that carries one of three sub-commands: untraceable,
 * authenticate or read buffer. Each constructor computes the payload size with GetParameterSize
 * and may build a singulation block to pick the tag. It then calls one setup method, which fixes
 * mSubCmd, mSubCmdSize and the V2 flag bits. SerializePayload writes a common header, the
 * singulation block, the sub-command header and the sub-command's own parameters.
 * DeserializePayload fills mAuthResp or mRdBufferResp only on success status, so GetAuthResponse
 * and GetRdBufferResp return null otherwise, and both stay null for untraceable.
 */
using System;
using static NurApiDotNet.NurApi;

namespace NurApiDotNet.Commands
{
    public class NurCmdGen2V2 : NurCmd
    {
        public const int CMD = 70;

        // Sub commands
        public const int SUBCMD_UNTRACEABLE = 0xe200;
        public const int SUBCMD_AUTHENTICATE = 0xd5;
        public const int SUBCMD_READBUFFER = 0xd2;

        // Flags
        public const int V2_RX_ATTN_BIT = 0x01;
        public const int V2_RESELECT_BIT = 0x02;

        /// <summary>
        /// Sub-command code, written as a word after the singulation block; exactly one setup
        /// method sets it in each constructor.
        /// </summary>
        private int mSubCmd;
        /// <summary>
        /// V2 flag word: bit 0 (V2_RX_ATTN_BIT) comes from rxAttn and bit 1 (V2_RESELECT_BIT) from
        /// reSelect, which only authenticate uses.
        /// </summary>
        private int mFlags;
        /// <summary>
        /// Byte count of the sub-command parameters, written just before them: 6 for untraceable
        /// and read buffer, 9 plus the message bytes for authenticate.
        /// </summary>
        private int mSubCmdSize;
        /// <summary>
        /// Six bytes: the sub-command word, V2 flag word and size word that SerializePayload writes
        /// ahead of the parameters.
        /// </summary>
        private const int SZ_GEN2_CMD_HEADER = 6;
        /// <summary>
        /// Six one-byte untraceable fields, matching the six PacketByte calls in
        /// SerializeSubCommandParameters.
        /// </summary>
        private const int SZ_UNTRACEBALE_PARAM = 6;
        /// <summary>
        /// Three words: bit address, bit count and timeout.
        /// </summary>
        private const int SZ_READBUFFER_PARAM = 6;
        /// <summary>
        /// The CSI byte plus four words (rxLength, timeout, preTxWait, msgBitLength), before the
        /// message bytes.
        /// </summary>
        private const int SZ_AUTHPARAM_HEADER = 9;
        /// <summary>
        /// Written as a dword right after the leading flag byte; it is 0 for every authenticate
        /// constructor.
        /// </summary>
        private readonly int mPassword;
        /// <summary>
        /// Sets bit 0 of the leading flag byte.
        /// </summary>
        private readonly bool mSecured;

        /// <summary>
        /// When no selection is given, this default block is serialized; its Flags are ORed into
        /// the leading flag byte.
        /// </summary>
        private NurRWSingulationBlock mSb = new NurRWSingulationBlock();
        private NurApi.UntraceableParam mUtraceParam = null;
        private NurApi.AuthenticateParam mAuthParam = null;
        private NurV2ReadBufferParam mRdBufferParam = null;

        private NurApi.AuthenticateResp mAuthResp = null;
        private NurApi.V2ReadBufferResp mRdBufferResp = null;

        /// <summary>
        /// Uses the per-command timeout when one is set, else the owner's long communication
        /// timeout.
        /// </summary>
        public override int GetTimeout()
        {
            if (timeout.HasValue == false)
            {
                return mOwner.CommLongTimeoutMilliSec;
            }
            return timeout.Value;
        }

        public NurApi.AuthenticateResp GetAuthResponse()
        {
            return mAuthResp;
        }

        public NurApi.V2ReadBufferResp GetRdBufferResp()
        {
            return mRdBufferResp;
        }

        /// <summary>
        /// Payload size for the base constructor: 6 header bytes plus 11, plus the sub-command's
        /// parameter size, plus 8 and the mask bytes when a mask is given. Authenticate always
        /// counts 128 message bytes. Example: untraceable selected by a 12-byte EPC gives 6 + 11 +
        /// 6 + 8 + 12 = 43.
        /// </summary>
        static int GetParameterSize(int maskBitLength, int subCommand)
        {
            int parameterSize = 0;

            parameterSize += SZ_GEN2_CMD_HEADER + 11;

            if (subCommand == SUBCMD_AUTHENTICATE)
            {
                parameterSize += SZ_AUTHPARAM_HEADER + 128;
            }
            else if (subCommand == SUBCMD_UNTRACEABLE)
            {
                parameterSize += SZ_UNTRACEBALE_PARAM;
            }
            else if (subCommand == SUBCMD_READBUFFER)
            {
                parameterSize += SZ_READBUFFER_PARAM;
            }

            if (maskBitLength > 0)
            {
                parameterSize += 8 + (NurApi.BitLenToByteLen(maskBitLength));
            }

            return parameterSize;
        }

        private void SetupSelection(byte selBank, uint selAddr, int maskBitLen, byte[] selMask)
        {
            this.mSb = new NurRWSingulationBlock(selBank, selAddr, maskBitLen, selMask);
        }

        /// <summary>
        /// Stores a new UntraceableParam built from the caller's and selects the untraceable
        /// sub-command; only the RX attention bit applies here.
        /// </summary>
        private void SetupParameters(NurApi.UntraceableParam utrParam)
        {
            this.mUtraceParam = new NurApi.UntraceableParam(utrParam);
            if (utrParam.rxAttn)
            {
                this.mFlags |= V2_RX_ATTN_BIT;
            }

            this.mSubCmd = SUBCMD_UNTRACEABLE;
            this.mSubCmdSize = SZ_UNTRACEBALE_PARAM;
        }

        /// <summary>
        /// mSubCmdSize is 9 plus the byte length of msgBitLength; for example a 128-bit message
        /// gives 9 + 16 = 25.
        /// </summary>
        private void SetupParameters(NurApi.AuthenticateParam authParam)
        {
            this.mAuthParam = new NurApi.AuthenticateParam(authParam);
            if (authParam.rxAttn)
            {
                this.mFlags |= V2_RX_ATTN_BIT;
            }
            if (authParam.reSelect)
            {
                this.mFlags |= V2_RESELECT_BIT;
            }

            this.mSubCmd = SUBCMD_AUTHENTICATE;
            this.mSubCmdSize = SZ_AUTHPARAM_HEADER + NurApi.BitLenToByteLen((int)authParam.msgBitLength);
        }

        /// <summary>
        /// Only the caller's bit address and bit count are carried over; the timeout written later
        /// is the one held by the new NurV2ReadBufferParam.
        /// </summary>
        void SetupRdBufParameters(int bitAddress, int bitCount)
        {
            mRdBufferParam = new NurV2ReadBufferParam(bitAddress, bitCount);
            this.mSubCmd = SUBCMD_READBUFFER;
            this.mSubCmdSize = SZ_READBUFFER_PARAM;
        }

		// For untraceable protocol
		public NurCmdGen2V2(int password, NurApi.UntraceableParam utrParam) :
			base(CMD, 0, GetParameterSize(0, SUBCMD_UNTRACEABLE))
		{
			// Untraceable with no selection: always secured with the given password, using the
			// default singulation block.
			SetupParameters(utrParam);
			this.mPassword = password;
            this.mSecured = true;
		}

        public NurCmdGen2V2(int password, byte[] epc, NurApi.UntraceableParam utrParam) :
			base(CMD, 0, GetParameterSize(epc.Length * 8, SUBCMD_UNTRACEABLE))
		{
			// Selects by EPC: bank 1 (EPC memory) from bit address 32, matching all epc.Length * 8
			// bits.
			SetupSelection(1, 32, epc.Length * 8, epc);
			SetupParameters(utrParam);
			this.mPassword = password;
            this.mSecured = true;
        }

		public NurCmdGen2V2(int password, byte selBank, uint selAddr, int maskBitLen, byte[] selMask, NurApi.UntraceableParam utrParam) : 
			base(CMD, 0, GetParameterSize(maskBitLen, SUBCMD_UNTRACEABLE))
		{
			SetupSelection(selBank, selAddr, maskBitLen, selMask);
			SetupParameters(utrParam);
			this.mPassword = password;
            this.mSecured = true;
        }

		// For Gen2 V2 Authenticate protocol
		public NurCmdGen2V2(NurApi.AuthenticateParam authParam) :
            base(CMD, 0, GetParameterSize(0, SUBCMD_AUTHENTICATE))
		{
			// Authenticate is always sent unsecured with password 0.
			SetupParameters(authParam);
			this.mPassword = 0;
            this.mSecured = false;
        }

		public NurCmdGen2V2(byte[] epc, NurApi.AuthenticateParam authParam) :
			base(CMD, 0, GetParameterSize(epc.Length * 8, SUBCMD_AUTHENTICATE))
		{
			SetupSelection(1, 32, epc.Length * 8, epc);
			SetupParameters(authParam);
			this.mPassword = 0;
            this.mSecured = false;
        }

		public NurCmdGen2V2(byte selBank, uint selAddr, int maskBitLen, byte[] selMask, NurApi.AuthenticateParam authParam) :
			base(CMD, 0, GetParameterSize(maskBitLen, SUBCMD_AUTHENTICATE))
		{
			SetupSelection(selBank, selAddr, maskBitLen, selMask);
			SetupParameters(authParam);
			this.mPassword = 0;
            this.mSecured = false;
        }
		/// <summary>
		/// Only the read-buffer form lets the caller choose whether to send secured.
		/// </summary>
		public NurCmdGen2V2(bool secured, int password, byte selBank, uint selAddr, int maskBitLen, byte[] selMask, NurV2ReadBufferParam rdParam) :
			base(CMD, 0, GetParameterSize(maskBitLen, SUBCMD_READBUFFER))
		{
			SetupSelection(selBank, selAddr, maskBitLen, selMask);
            SetupRdBufParameters(rdParam.bitAddress, rdParam.bitCount);
            this.mPassword = password;
            this.mSecured = secured;
        }

        /// <summary>
        /// Writes the parameters of the sub-command chosen at setup and returns their byte count: 6
        /// for untraceable and read buffer, and 9 plus the GetMessage bytes for authenticate.
        /// </summary>
        int SerializeSubCommandParameters(byte[] data, int srcOffset)
        {
		    int offset = srcOffset;

            if (this.mSubCmd == SUBCMD_UNTRACEABLE)
            {
                offset += PacketByte(data, offset, mUtraceParam.setU ? 1 : 0);
                offset += PacketByte(data, offset, mUtraceParam.hideEPC ? 1 : 0);
                offset += PacketByte(data, offset, mUtraceParam.epcWordLen);
                offset += PacketByte(data, offset, mUtraceParam.tidPolicy);
                offset += PacketByte(data, offset, mUtraceParam.hideUser ? 1 : 0);
                offset += PacketByte(data, offset, mUtraceParam.rangePolicy);
            }
            else if (this.mSubCmd == SUBCMD_AUTHENTICATE)
            {
                offset += PacketByte(data, offset, (int)mAuthParam.csi);
                offset += PacketWord(data, offset, (int)mAuthParam.rxLength);
                offset += PacketWord(data, offset, (int)mAuthParam.timeout);
                offset += PacketWord(data, offset, (int)mAuthParam.preTxWait);
                offset += PacketWord(data, offset, (int)mAuthParam.msgBitLength);
                offset += PacketBytes(data, offset, mAuthParam.GetMessage());
            }
            else if (this.mSubCmd == SUBCMD_READBUFFER)
            {
                offset += PacketWord(data, offset, mRdBufferParam.bitAddress);
                offset += PacketWord(data, offset, mRdBufferParam.bitCount);
                offset += PacketWord(data, offset, mRdBufferParam.timeout);
            }

            return offset - srcOffset;
        }

        /// <summary>
        /// Payload order: flag byte (bit 0 secured plus singulation flags), password dword,
        /// singulation block, sub-command word, V2 flag word, parameter size word, then the
        /// parameters; returns the bytes written.
        /// </summary>
        public override int SerializePayload(byte[] data, int offset)
        {
            int startOffset = offset;
            int flags = 0;
            if (mSecured)
            {
                flags |= 0x01;
            }
            flags |= mSb.Flags;

            offset += PacketByte(data, offset, flags);
            offset += PacketDword(data, offset, mPassword);
            // Serialize returns the new offset, not a length, so the result is assigned rather
            // than added.
            offset = mSb.Serialize(data, offset);
            offset += PacketWord(data, offset, mSubCmd);
            offset += PacketWord(data, offset, mFlags);
            offset += PacketWord(data, offset, mSubCmdSize);

            offset += SerializeSubCommandParameters(data, offset);

            return offset - startOffset;
        }

        /// <summary>
        /// Reads a reply only on success status; other statuses leave both response objects null.
        /// </summary>
        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            int startOffset = offset;

            offset += 2; // command status should be 0 at this point

            if (this.status == NurApi.SUCCESS)
            {
                if (this.mSubCmd == SUBCMD_AUTHENTICATE)
                {
                    byte replyOrErr; // 0 = reply, 2 = tag error
                    int msgLenOrErr; // message length bits when success, else error code

                    int replyLen = 0;
                    mAuthResp = new NurApi.AuthenticateResp();
                    // Layout read here: the reply-or-error byte, two skipped bytes, the
                    // length-or-error word, then the reply bytes.
                    replyOrErr = data[offset++];
                    offset += 2;
                    msgLenOrErr = NurPacket.BytesToWord(data, offset);
                    offset += 2;

                    if (replyOrErr == 0)
                    {
                        // This is an reply
                        mAuthResp.status = NurApi.SUCCESS;
                        replyLen = NurApi.BitLenToByteLen(msgLenOrErr);
                        mAuthResp.bitLength = msgLenOrErr;
                    }
                    else if (replyOrErr == 2)
                    {
                        // This is an error
                        byte err = data[offset];
                        mAuthResp.bitLength = 8;
                        mAuthResp.status = 2;
                        mAuthResp.tagError = err;
                        mAuthResp.reply = new byte[] { err };
                    }
                    else
                    {
                        // Any other indicator leaves a single zero byte as the reply, with status
                        // and bit length not set here.
                        mAuthResp.reply = new byte[1];
                    }

                    // A successful reply is copied from the packet; an error keeps its one-byte
                    // reply.
                    if (replyLen > 0)
                    {
                        mAuthResp.reply = new byte[replyLen];
                        Array.Copy(data, offset, mAuthResp.reply, 0, replyLen);
                    }
                }
                else if (this.mSubCmd == SUBCMD_READBUFFER)
                {
                    // Read-buffer reply: a bit-length word, then the data bytes; a zero length
                    // gives an empty buffer rather than null.
                    mRdBufferResp = new V2ReadBufferResp();
                    mRdBufferResp.bitLength = NurPacket.BytesToWord(data, offset);
                    offset += 2;
                    int replyLen = NurApi.BitLenToByteLen(mRdBufferResp.bitLength);
                    if (replyLen > 0)
                    {
                        mRdBufferResp.buffer = new byte[replyLen];
                        Array.Copy(data, offset, mRdBufferResp.buffer, 0, replyLen);
                    }
                    else
                    {
                        mRdBufferResp.buffer = new byte[0];
                    }
                }
            }
        }
    }
}
