namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NXP EAS alarm: a single check whether any tag in the field has its EAS flag set (status 0
    /// when one answers), or the start / stop of the alarm stream, whose notifications reach
    /// NurApi.NXPAlarmStreamEvent. The success of a stream command sets the owner's
    /// alarm-stream-running flag.
    /// </summary>
    public class NurCmdNxpEasAlarm : NurCmd
    {
        public const int CMD = (int)NUR_CMD.NUR_NXPCMD_EASALARM;
        public const int CMD_STREAM = (int)NUR_CMD.NUR_NXPCMD_EASALARMSTREAM;

        private readonly bool mStream;
        private readonly bool mStart;

        public override int GetTimeout()
        {
            if (timeout == null)
                return mOwner.CommLongTimeoutMilliSec;
            else
                return timeout.Value;
        }

        /// <summary>
        /// Single alarm check.
        /// </summary>
        public NurCmdNxpEasAlarm() : base(CMD)
        {
        }

        /// <summary>
        /// Alarm stream start or stop.
        /// </summary>
        /// <param name="start">True starts the stream, false stops it.</param>
        public NurCmdNxpEasAlarm(bool start) : base(CMD_STREAM, 0, 1)
        {
            mStream = true;
            mStart = start;
        }

        /// <summary>
        /// Serialize payload: nothing for the single check; 1 (start) or 0 (stop) for the stream.
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            if (!mStream)
                return 0;
            return PacketByte(data, offset, mStart ? 1 : 0);
        }

        /// <summary>
        /// Own set status, called from NurApi after command is done.
        /// </summary>
        public override void SetStatus(int flags, int status)
        {
            base.SetStatus(flags, status);
            if (!mStream)
                return;
            // A failed start, and any stop, marks the stream as not running.
            mOwner.mNxpAlarmStreamRunning = mStart && status == NurApi.SUCCESS;
        }
    }
}
