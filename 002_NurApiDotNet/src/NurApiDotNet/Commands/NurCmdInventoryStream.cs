/*
 * Builds command 0x39, which starts or stops a continuous inventory stream and records on the
 * owning API whether a stream is now running. The constructor picks one of three payloads: none to
 * stop, a single byte 1 to start with defaults, or Q, session and rounds to start with explicit
 * values.
 */
using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    public class NurCmdInventoryStream : NurCmd
    {
        public const int CMD = 0x39; /* = InventoryStreamInReqCmd */
        private bool mStopStream;
        private readonly int Q;
        private readonly int session;
        private readonly int rounds;
        private readonly bool isParameterCommand;

        public NurCmdInventoryStream(bool stopStream = false) : base(CMD, 0, stopStream ? 0 : 1)
        {
            mStopStream = stopStream;  // true if command was stop, false if start command
        }

        /// <summary>
        /// Q must be 0..15 and session 0..3, checked here at construction. Rounds is written as
        /// given.
        /// </summary>
        public NurCmdInventoryStream(int Q, int session, int rounds) : base(CMD, 0, 3)
        {
            if (Q < 0 || Q > 15 || session < 0 || session > 3)
                throw new NurApiInvalidParameterException("Invalid Q or session");

            this.Q = Q;
            this.session = session;
            this.rounds = rounds;
            isParameterCommand = true;
        }

        public override int SerializePayload(byte[] data, int offset)
        {
            if (mStopStream)
                return 0;

            // The default start form sends the single byte 1 instead of the three parameters.
            if (!isParameterCommand)
            {
                NurPacket.PacketByte(data, offset, 1);
                return 1;
            }

            int pos = offset;
            pos += NurPacket.PacketByte(data, pos, Q);
            pos += NurPacket.PacketByte(data, pos, session);
            pos += NurPacket.PacketByte(data, pos, rounds);
            return pos - offset;
        }

        /// <summary>
        /// Own set status, called from NurApi after command is done.
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="status"></param>
        public override void SetStatus(int flags, int status)
        {
            base.SetStatus(flags, status);
            // Only a successful start leaves the running flag set. A stop command or any
            // non-success status clears it.
            if (!mStopStream && status == NurApi.SUCCESS)
                mOwner.mInventoryStreamRunning = true;
            else
                mOwner.mInventoryStreamRunning = false;
        }
    }
}
