namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NXP EAS (electronic article surveillance) flag set / reset on the tags that match the select
    /// mask; the payload is that of NurCmdNxpReadProtect.
    /// </summary>
    public class NurCmdNxpEas : NurCmdNxpReadProtect
    {
        public new const int CMD = (int)NUR_CMD.NUR_NXPCMD_EAS;

        /// <param name="passwd">Tag access password.</param>
        /// <param name="set">True sets the EAS flag, false resets it.</param>
        /// <param name="sBank">Select mask bank.</param>
        /// <param name="sAddress">Select mask bit address.</param>
        /// <param name="sMaskBitLength">Select mask length in bits.</param>
        /// <param name="sMask">Select mask.</param>
        public NurCmdNxpEas(uint passwd, bool set, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask) :
            base(CMD, passwd, set, sBank, sAddress, sMaskBitLength, sMask)
        {
        }
    }
}
