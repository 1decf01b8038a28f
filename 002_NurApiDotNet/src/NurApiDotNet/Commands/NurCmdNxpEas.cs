namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NXP EAS (electronic article surveillance) flag set / reset on the tags that match the select
    /// mask.
    /// </summary>
    public class NurCmdNxpEas : NurCmd
    {
        public const int CMD = (int)NUR_CMD.NUR_NXPCMD_EAS;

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
        /// <param name="set">True sets the EAS flag, false resets it.</param>
        /// <param name="sBank">Select mask bank.</param>
        /// <param name="sAddress">Select mask bit address.</param>
        /// <param name="sMaskBitLength">Select mask length in bits.</param>
        /// <param name="sMask">Select mask.</param>
        public NurCmdNxpEas(uint passwd, bool set, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask) :
            base(CMD, 0, 13 + NurApi.BitLenToByteLen(sMaskBitLength))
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

            // 0x01: the access password follows.
            pos += PacketByte(data, pos, mSb.Flags | 0x01);
            pos += PacketDword(data, pos, mPasswd);
            pos = mSb.Serialize(data, pos);
            pos += PacketByte(data, pos, mSet ? 1 : 0);

            return pos - offset;
        }
    }
}
