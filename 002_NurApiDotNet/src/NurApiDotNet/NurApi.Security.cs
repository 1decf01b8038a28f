using System;
using NurApiDotNet.Commands;
using NurApiDotNet.Exceptions;

namespace NurApiDotNet
{
    public partial class NurApi
    {
        /// <summary>
        /// Raised for each NXP EAS alarm notification while the alarm stream runs
        /// (NXPStartAlarmStream). Raised on the transport's thread.
        /// </summary>
        public event EventHandler<NXPAlarmStreamData> NXPAlarmStreamEvent;

        #region Gen2 version 2

        /// <summary>
        /// Parameters of the Gen2 version 2 Untraceable command.
        /// </summary>
        public class UntraceableParam
        {
            /// <summary>
            /// Value to set to the tag's U (untraceable) bit.
            /// </summary>
            public bool setU;
            /// <summary>
            /// Hide the EPC memory above epcWordLen words.
            /// </summary>
            public bool hideEPC;
            /// <summary>
            /// Hide the User memory.
            /// </summary>
            public bool hideUser;
            /// <summary>
            /// Use receiver attenuation during the command.
            /// </summary>
            public bool rxAttn;
            /// <summary>
            /// EPC length in 16-bit words the tag shows (0..31).
            /// </summary>
            public int epcWordLen;
            /// <summary>
            /// TID policy: 0 = show all, 1 = hide the part above the allocation class and
            /// manufacturer, 2 = hide all.
            /// </summary>
            public int tidPolicy;
            /// <summary>
            /// Operating range policy: 0 = normal, 1 = toggle temporarily, 2 = reduced.
            /// </summary>
            public int rangePolicy;

            /// <summary>
            /// Parameters with all hiding off.
            /// </summary>
            public UntraceableParam()
            {
            }

            /// <summary>
            /// Copy constructor.
            /// </summary>
            /// <param name="src">Parameters to copy.</param>
            public UntraceableParam(UntraceableParam src)
            {
                setU = src.setU;
                hideEPC = src.hideEPC;
                hideUser = src.hideUser;
                rxAttn = src.rxAttn;
                epcWordLen = src.epcWordLen;
                tidPolicy = src.tidPolicy;
                rangePolicy = src.rangePolicy;
            }
        }

        /// <summary>
        /// Parameters of the Gen2 version 2 Authenticate command: the crypto suite, the expected
        /// reply length and the message sent to the tag.
        /// </summary>
        public class AuthenticateParam
        {
            /// <summary>
            /// Longest message in bits.
            /// </summary>
            public const int MAX_MSG_BITS = 1024;

            /// <summary>
            /// Use receiver attenuation during the command.
            /// </summary>
            public bool rxAttn;
            /// <summary>
            /// Select the tag again before the command.
            /// </summary>
            public bool reSelect;
            /// <summary>
            /// Crypto suite indicator (0 = ISO/IEC 29167-10, AES-128).
            /// </summary>
            public uint csi;
            /// <summary>
            /// Expected reply length in bits; 0 takes the reply as long as the tag sends.
            /// </summary>
            public uint rxLength;
            /// <summary>
            /// Reply timeout in milliseconds.
            /// </summary>
            public uint timeout;
            /// <summary>
            /// Wait before transmitting, in microseconds.
            /// </summary>
            public uint preTxWait;
            /// <summary>
            /// Message length in bits; set by SetMessage.
            /// </summary>
            public uint msgBitLength;

            private byte[] mMessage = new byte[0];

            /// <summary>
            /// Parameters without a message.
            /// </summary>
            public AuthenticateParam()
            {
            }

            /// <summary>
            /// Copy constructor; the message is copied too.
            /// </summary>
            /// <param name="src">Parameters to copy.</param>
            public AuthenticateParam(AuthenticateParam src)
            {
                rxAttn = src.rxAttn;
                reSelect = src.reSelect;
                csi = src.csi;
                rxLength = src.rxLength;
                timeout = src.timeout;
                preTxWait = src.preTxWait;
                msgBitLength = src.msgBitLength;
                mMessage = (byte[])src.mMessage.Clone();
            }

            /// <summary>
            /// Sets the message sent to the tag.
            /// </summary>
            /// <param name="bits">Message length in bits, 1..MAX_MSG_BITS.</param>
            /// <param name="message">Message, at least (bits + 7) / 8 bytes; the rest is not sent.</param>
            /// <exception cref="NurApiInvalidParameterException">Length out of range or buffer too short.</exception>
            public void SetMessage(int bits, byte[] message)
            {
                if (bits < 1 || bits > MAX_MSG_BITS || message == null || message.Length < BitLenToByteLen(bits))
                    throw new NurApiInvalidParameterException("Invalid message length", "SetMessage");
                mMessage = new byte[BitLenToByteLen(bits)];
                Array.Copy(message, mMessage, mMessage.Length);
                msgBitLength = (uint)bits;
            }

            /// <summary>
            /// Gets the message: (msgBitLength + 7) / 8 bytes.
            /// </summary>
            public byte[] GetMessage()
            {
                return mMessage;
            }
        }

        /// <summary>
        /// Reply of the Gen2 version 2 Authenticate command.
        /// </summary>
        public class AuthenticateResp
        {
            /// <summary>
            /// 0 when the tag replied; 2 when it answered a tag error (see tagError); otherwise
            /// the failed command's status.
            /// </summary>
            public int status;
            /// <summary>
            /// Reply length in bits.
            /// </summary>
            public int bitLength;
            /// <summary>
            /// Tag's error code when status is 2.
            /// </summary>
            public int tagError;
            /// <summary>
            /// Reply bytes, (bitLength + 7) / 8 of them.
            /// </summary>
            public byte[] reply;
        }

        /// <summary>
        /// Sets Untraceable to a tag selected by its EPC, including all (or selection) of the
        /// optional mode extensions.
        /// </summary>
        /// <param name="password">Tag access password.</param>
        /// <param name="epc">EPC of the tag.</param>
        /// <param name="utrParam">Untraceable parameters.</param>
        public void Gen2v2UntraceableByEPC(uint password, byte[] epc, UntraceableParam utrParam)
        {
            var cmd = new NurCmdGen2V2((int)password, epc, utrParam);
            cmd.Execute(this);
        }

        /// <summary>
        /// Runs the Authenticate command on a tag selected by its EPC.
        /// </summary>
        /// <param name="epc">EPC of the tag.</param>
        /// <param name="authParam">Authentication parameters.</param>
        /// <returns>The tag's reply.</returns>
        public AuthenticateResp Gen2v2AuthenticateByEPC(byte[] epc, AuthenticateParam authParam)
        {
            var cmd = new NurCmdGen2V2(epc, authParam);
            cmd.Execute(this);
            return cmd.GetAuthResponse();
        }

        /// <summary>
        /// Reads bits of the User memory of a tag selected by its EPC.
        /// </summary>
        /// <param name="secured">Indicates if Secured state is requested on command execution.</param>
        /// <param name="password">Tag access password.</param>
        /// <param name="epc">EPC of the tag.</param>
        /// <param name="bitAddress">Bit address of the user memory to be read.</param>
        /// <param name="bitCount">Amount of bits to be read.</param>
        /// <returns>V2 read buffer response.</returns>
        public V2ReadBufferResp Gen2v2ReadBufferByEPC(bool secured, uint password, byte[] epc, ushort bitAddress, ushort bitCount)
        {
            var cmd = new NurCmdGen2V2(secured, (int)password, 1, NUR_DC_RXLF80k, epc.Length * 8, epc,
                new NurV2ReadBufferParam(bitAddress, bitCount));
            cmd.Execute(this);
            return cmd.GetRdBufferResp();
        }

        /// <summary>
        /// Runs Authenticate with authParam, with its receive attenuation and re-select taken from
        /// the arguments. A tag (or none) that the reader reports with an error status gives a
        /// response carrying that status instead of an exception.
        /// </summary>
        /// <param name="byEpc">Select by the EPC given in mask (bank and address are not used).</param>
        /// <param name="reSelect">Select the tag again before the command.</param>
        /// <param name="rxAttn">Non-zero: use receiver attenuation.</param>
        /// <param name="sBank">Select mask bank.</param>
        /// <param name="sAddress">Select mask bit address.</param>
        /// <param name="sMaskBitLength">Select mask length in bits; 0 selects no tag in particular.</param>
        /// <param name="mask">Select mask, or the EPC when byEpc.</param>
        /// <param name="authParam">Authentication parameters.</param>
        /// <exception cref="NurApiException">Not connected, or no reply in time.</exception>
        private AuthenticateResp _Authenticate(bool byEpc, bool reSelect, int rxAttn,
            byte sBank, uint sAddress, int sMaskBitLength, byte[] mask, AuthenticateParam authParam)
        {
            var param = new AuthenticateParam(authParam);
            param.reSelect = reSelect;
            param.rxAttn = (rxAttn != 0);

            NurCmdGen2V2 cmd;
            if (byEpc)
                cmd = new NurCmdGen2V2(mask, param);
            else
                cmd = new NurCmdGen2V2(sBank, sAddress, sMaskBitLength, mask, param);

            ThrowIfNotConnected();
            try
            {
                cmd.Execute(this);
            }
            catch (NurApiException)
            {
                // No status means no reply at all: that is not the tag's answer.
                if (cmd.GetStatus() == SUCCESS)
                    throw;
                return new AuthenticateResp { status = cmd.GetStatus(), reply = new byte[0] };
            }
            return cmd.GetAuthResponse();
        }

        #endregion Gen2 version 2

        #region TAM parameters

        /// <summary>
        /// Parameters of an ISO/IEC 29167-10 TAM exchange.
        /// </summary>
        public class TAM_PARAM
        {
            /// <summary>
            /// Decrypt the tag's reply with the key.
            /// </summary>
            public bool decrypt;
            /// <summary>
            /// Verifier key identifier.
            /// </summary>
            public int keyNum;
            /// <summary>
            /// Verifier AES-128 key, 16 bytes.
            /// </summary>
            public byte[] key = new byte[16];
            /// <summary>
            /// TAM2: number of 64-bit memory blocks to read, 1..16.
            /// </summary>
            public int blockCount;
            /// <summary>
            /// TAM2: memory profile indicator (0..15): which memory the blocks are read from.
            /// </summary>
            public int mpi;
            /// <summary>
            /// TAM2: first block to read, in 64-bit blocks (0..0xFFF).
            /// </summary>
            public int offset;
            /// <summary>
            /// TAM2: protection mode of the memory blocks (0 plain, 1 encrypted; 2 and 3 are not
            /// supported).
            /// </summary>
            public int protMode;
        }

        /// <summary>
        /// Result of an ISO/IEC 29167-10 TAM exchange.
        /// </summary>
        public class TAM_RESP
        {
            /// <summary>
            /// First 128-bit reply block, decrypted.
            /// </summary>
            public byte[] firstBlock;
            /// <summary>
            /// Confirmation code from the first block (0x96C5 when valid).
            /// </summary>
            public ushort C_TAM;
            /// <summary>
            /// Tag random from the first block.
            /// </summary>
            public uint TRnd32;
            /// <summary>
            /// The reply was verified.
            /// </summary>
            public bool ok;
            /// <summary>
            /// The tag replied.
            /// </summary>
            public bool response;
            /// <summary>
            /// Memory blocks of a TAM2 reply, decrypted.
            /// </summary>
            public byte[] blockData;
            /// <summary>
            /// Number of 64-bit memory blocks the tag returned.
            /// </summary>
            public uint szBlocks;
        }

        /// <summary>
        /// Checks a TAM key and memory block count.
        /// </summary>
        /// <param name="key">AES-128 key: 16 bytes.</param>
        /// <param name="blockCount">Memory blocks asked for: 0 (TAM1) to 16.</param>
        /// <exception cref="NurApiInvalidParameterException">A check failed.</exception>
        private static void TAM_ParamCheck(byte[] key, int blockCount)
        {
            if (key == null || key.Length != 16)
                throw new NurApiInvalidParameterException("TAM key must be 16 bytes", "TAM_ParamCheck", "NurApi.Security.cs", 357);
            if (blockCount < 0 || blockCount > 16)
                throw new NurApiInvalidParameterException("TAM block count must be 0 to 16", "TAM_ParamCheck", "NurApi.Security.cs", 359);
        }

        /// <summary>
        /// Result with an empty 16-byte first block and no memory blocks.
        /// </summary>
        private static TAM_RESP AllocTAMResp()
        {
            return new TAM_RESP
            {
                firstBlock = new byte[16],
                blockData = new byte[0],
            };
        }

        /// <summary>
        /// TAM1 parameters: decrypting, with a copy of the key.
        /// </summary>
        private static TAM_PARAM AllocTAMParam(byte keyNum, byte[] key)
        {
            TAM_ParamCheck(key, 0);
            TAM_PARAM p = new TAM_PARAM();
            p.decrypt = true;
            p.keyNum = keyNum;
            Array.Copy(key, p.key, 16);
            return p;
        }

        /// <summary>
        /// TAM2 parameters: decrypting, with a copy of the key; every field is range checked,
        /// as the TAM2 message packs them into nibbles.
        /// </summary>
        /// <exception cref="NurApiInvalidParameterException">A value out of range.</exception>
        private static TAM_PARAM AllocTAM2Param(byte keyNum, byte[] key, int blockCount, byte mpi, ushort offset, byte protMode)
        {
            TAM_ParamCheck(key, blockCount);
            if (blockCount < 1)
                throw new NurApiInvalidParameterException("TAM2 block count must be 1 to 16", "AllocTAM2Param", "NurApi.Security.cs", 396);
            if (mpi > 0xF || offset > 0xFFF || protMode > 0x3)
                throw new NurApiInvalidParameterException("TAM2 mpi, offset or protection mode out of range", "AllocTAM2Param", "NurApi.Security.cs", 398);

            TAM_PARAM p = AllocTAMParam(keyNum, key);
            p.blockCount = blockCount;
            p.mpi = mpi;
            p.offset = offset;
            p.protMode = protMode;
            return p;
        }

        /// <summary>
        /// Authenticate parameters for a TAM exchange: no attenuation, no re-select, 20 ms reply
        /// timeout; the message is set by the caller.
        /// </summary>
        /// <param name="csi">Crypto suite indicator.</param>
        /// <param name="rxLength">Expected reply length in bits.</param>
        /// <param name="msgBits">Message length in bits.</param>
        private static AuthenticateParam AllocAuthParam(int csi, ushort rxLength, int msgBits)
        {
            AuthenticateParam p = new AuthenticateParam();
            p.csi = (uint)csi;
            p.rxLength = rxLength;
            p.timeout = 20;
            p.preTxWait = 0;
            p.msgBitLength = (uint)msgBits;
            return p;
        }

        #endregion TAM parameters

        #region Custom exchange

        /// <summary>
        /// Parameters of a custom exchange: the bits sent to the tag and how its reply is taken.
        /// </summary>
        public class CustomExchangeParams
        {
            /// <summary>
            /// Bits to send, 1..1024.
            /// </summary>
            public ushort txLen;
            /// <summary>
            /// Bits expected in the reply (unless rxLenUnknown or txOnly).
            /// </summary>
            public ushort rxLen;
            /// <summary>
            /// Reply timeout in milliseconds.
            /// </summary>
            public uint rxTimeout;
            /// <summary>
            /// 1: the tag replies as to a write (delayed reply).
            /// </summary>
            public uint asWrite;
            /// <summary>
            /// 1: the tag handle is appended to the bits sent.
            /// </summary>
            public uint appendHandle;
            /// <summary>
            /// 1: the bits sent are XORed with the tag's RN16.
            /// </summary>
            public uint xorRN16;
            /// <summary>
            /// 1: send only, no reply is taken.
            /// </summary>
            public uint txOnly;
            /// <summary>
            /// 1: no CRC-16 is added to the bits sent.
            /// </summary>
            public uint noTxCRC;
            /// <summary>
            /// 1: the reply carries no CRC-16.
            /// </summary>
            public uint noRxCRC;
            /// <summary>
            /// 1: CRC-5 instead of CRC-16 is added to the bits sent.
            /// </summary>
            public uint txCRC5;
            /// <summary>
            /// 1: the reply length is not known; the reply is taken as long as the tag sends.
            /// </summary>
            public uint rxLenUnknown;
            /// <summary>
            /// 1: the tag handle is stripped from the reply.
            /// </summary>
            public uint rxStripHandle;
            /// <summary>
            /// Bits to send, most significant bit first; at least (txLen + 7) / 8 bytes.
            /// </summary>
            public byte[] bitBuffer = new byte[128];
        }

        /// <summary>
        /// Tag's reply to a custom exchange.
        /// </summary>
        public class CustomExchangeResponse
        {
            /// <summary>
            /// Reply length in bits.
            /// </summary>
            public int bitLength;
            /// <summary>
            /// Reply bits, most significant bit first; (bitLength + 7) / 8 bytes.
            /// </summary>
            public byte[] tagBytes = new byte[0];
        }

        #endregion Custom exchange

        #region NXP alarm stream

        /// <summary>
        /// Data of an NXP EAS alarm stream notification.
        /// </summary>
        public class NXPAlarmStreamData
        {
            /// <summary>
            /// An EAS-armed tag answered.
            /// </summary>
            public bool armed;
        }

        /// <summary>
        /// Passes an NXP EAS alarm notification to NXPAlarmStreamEvent.
        /// </summary>
        private void OnNxpAlarmNotification(byte[] data, int offset, int dataLen)
        {
            var alarm = new NXPAlarmStreamData();
            alarm.armed = dataLen > 0 && data[offset] != 0;
            NXPAlarmStreamEvent?.Invoke(this, alarm);
        }

        #endregion NXP alarm stream
    }
}
