using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NURAPI ResetTarget command: sets the inventoried flag of the tags in the field, in one
    /// session, to target A or B.
    /// </summary>
    public class NurCmdResetTarget : NurCmd
    {
        public const int CMD = 0x3A;    /* NUR_CMD_RESETTARGET */

        private int mSession;
        private bool mTargetIsA;

        public override int GetTimeout()
        {
            if (timeout == null)
                return mOwner.CommLongTimeoutMilliSec;
            else
                return timeout.Value;
        }

        /// <summary>
        /// Create ResetTarget command.
        /// </summary>
        /// <param name="session">Inventory session, 0 to 3</param>
        /// <param name="targetIsA">True for target A, false for B</param>
        public NurCmdResetTarget(int session, bool targetIsA) :
            base(CMD, 0, 2)
        {
            if (session < 0 || session > 3)
                throw new NurApiInvalidParameterException("Session must be 0 to 3", "NurCmdResetTarget");
            mSession = session;
            mTargetIsA = targetIsA;
        }

        /// <summary>
        /// Serialize payload: session byte and target byte (0 = A, 1 = B).
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int startPos = offset;
            offset += PacketByte(data, offset, mSession);
            offset += PacketByte(data, offset, mTargetIsA ? 0 : 1);
            return offset - startPos;
        }
    }
}
