using System;
using System.Threading;
using System.Threading.Tasks;
using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Base of every module command: it serializes its payload, is sent as one frame by its owner
    /// NurApi, and parses the reply's status and payload.
    /// </summary>
    public abstract class NurCmd
    {
        /// <summary>
        /// Reply timeout of commands that do not ask for the long timeout.
        /// </summary>
        private const int DEFAULT_TIMEOUT_MS = 3000;

        protected NurApi mOwner;
        protected int? timeout;
        protected int status;

        private readonly int mCmd;
        private readonly int mFlags;
        private readonly int mPayloadSize;

        /// <summary>
        /// Command without payload.
        /// </summary>
        protected NurCmd(int cmd) : this(cmd, 0, 0)
        {
        }

        /// <summary>
        /// Command whose payload takes at most payloadSize bytes.
        /// </summary>
        protected NurCmd(int cmd, int flags, int payloadSize)
        {
            mCmd = cmd;
            mFlags = flags;
            mPayloadSize = payloadSize;
        }

        /// <summary>
        /// Milliseconds to wait for the reply.
        /// </summary>
        public virtual int GetTimeout()
        {
            return timeout ?? DEFAULT_TIMEOUT_MS;
        }

        /// <summary>
        /// Writes the payload at offset and returns the number of bytes written.
        /// </summary>
        public virtual int SerializePayload(byte[] data, int offset)
        {
            return 0;
        }

        /// <summary>
        /// Parses the reply payload of dataLen bytes at offset.
        /// </summary>
        public virtual void DeserializePayload(byte[] data, int offset, int dataLen)
        {
        }

        /// <summary>
        /// Called with the reply's flags and status before its payload is parsed.
        /// </summary>
        public virtual void SetStatus(int flags, int status)
        {
            this.status = status;
        }

        /// <summary>
        /// Status of the last reply; 0 (NurApi.SUCCESS) on success.
        /// </summary>
        public int GetStatus()
        {
            return status;
        }

        /// <summary>
        /// Sends the command through api and waits for its reply.
        /// </summary>
        /// <returns>This command, with its response parsed.</returns>
        /// <exception cref="NurApiException">Not connected, no reply in time, or an error status.</exception>
        public NurCmd Execute(NurApi api, CancellationTokenSource ct = null)
        {
            mOwner = api;
            api.ThrowIfNotConnected();

            byte[] payload = new byte[mPayloadSize];
            int payloadLen = SerializePayload(payload, 0);

            byte[] reply = api.Transceive(mCmd, mFlags, payload, payloadLen, GetTimeout(), ct);

            int replyFlags = NurPacket.BytesToWord(reply, NurApi.FRAME_FLAGS_POS);
            int replyLen = NurPacket.BytesToWord(reply, NurApi.FRAME_LEN_POS) - 2;
            SetStatus(replyFlags, reply[NurApi.FRAME_STATUS_POS]);
            // An error reply usually has no payload; only one that carries data is parsed.
            if (status == NurApi.SUCCESS || replyLen > 0)
                DeserializePayload(reply, NurApi.FRAME_PAYLOAD_POS, replyLen);

            if (status != NurApi.SUCCESS)
            {
                throw new NurApiException(String.Format("Command 0x{0:X2} failed with status {1}", mCmd, status),
                    GetType().Name + ".Execute", "NurCmd.cs", 107);
            }
            return this;
        }

        /// <summary>
        /// Runs Execute on a worker thread.
        /// </summary>
        public Task<NurCmd> ExecuteAsync(NurApi api, CancellationTokenSource ct)
        {
            return Task.Run(() => Execute(api, ct));
        }

        protected static int PacketByte(byte[] data, int offset, int value)
        {
            return NurPacket.PacketByte(data, offset, value);
        }

        protected static int PacketWord(byte[] data, int offset, int value)
        {
            return NurPacket.PacketWord(data, offset, value);
        }

        protected static int PacketDword(byte[] data, int offset, int value)
        {
            return NurPacket.PacketDword(data, offset, value);
        }

        protected static int PacketDword(byte[] data, int offset, uint value)
        {
            return NurPacket.PacketDword(data, offset, value);
        }

        protected static int PacketBytes(byte[] data, int offset, byte[] src)
        {
            return NurPacket.PacketBytes(data, offset, src);
        }

        protected static int PacketBytes(byte[] data, int offset, byte[] src, int count)
        {
            return NurPacket.PacketBytes(data, offset, src, count);
        }
    }
}
