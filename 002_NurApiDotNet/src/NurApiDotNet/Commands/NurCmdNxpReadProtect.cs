namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NXP Read Protect set / reset on a singulated tag. NurCmdNxpEas sends the same payload under
    /// its own code.
    /// </summary>
    public class NurCmdNxpReadProtect : NurCmd
    {
        public const int CMD = (int)NUR_CMD.NUR_NXPCMD_RDPROTECT;

        private uint mPasswd;
        private bool mSet;
        private NurRWSingulationBlock mSb;

        public override int GetTimeout()
        {
            if (timeout == null)
                return mOwner.CommLongTimeoutMilliSec;
            else
                return timeout.Value;
        }

        /// <param name="passwd">Tag access password.</param>
        /// <param name="set">True sets Read Protect, false resets it.</param>
        /// <param name="sBank">Select mask bank.</param>
        /// <param name="sAddress">Select mask bit address.</param>
        /// <param name="sMaskBitLength">Select mask length in bits.</param>
        /// <param name="sMask">Select mask.</param>
        public NurCmdNxpReadProtect(uint passwd, bool set, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask) :
            this(CMD, passwd, set, sBank, sAddress, sMaskBitLength, sMask)
        {
        }

        /// <summary>
        /// Set / reset command with this payload under the given command code.
        /// </summary>
        protected NurCmdNxpReadProtect(int cmd, uint passwd, bool set, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask) :
            base(cmd, 0, 13 + NurApi.BitLenToByteLen(sMaskBitLength))
        {
            mPasswd = passwd;
            mSet = set;
            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
        }

        /// <summary>
        /// Serialize payload: flags, access password, singulation block, then 1 (set) or 0 (reset).
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int pos = offset;

            pos = mSb.SerializeWithPassword(data, pos, true, mPasswd);
            pos += PacketByte(data, pos, mSet ? 1 : 0);

            return pos - offset;
        }
    }
}
