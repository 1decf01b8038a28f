namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NURAPI BlockWrite command: as NurCmdWriteTag, but the words are sent to the tag with
    /// BlockWrite, all in one block.
    /// </summary>
    public class NurCmdBlockWrite : NurCmdWriteTag
    {
        public new const int CMD = 0x35;    /* NUR_CMD_BLWRITE */

        /// <summary>
        /// Create BlockWrite command; the arguments are those of NurCmdWriteTag.
        /// </summary>
        public NurCmdBlockWrite(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            byte wrBank, uint wrAddress, int wrByteCount, byte[] wrBuffer) :
            base(CMD, 0, passwd, secured, sBank, sAddress, sMaskBitLength, sMask, wrBank, wrAddress, wrByteCount, wrBuffer)
        {
        }
    }
}
