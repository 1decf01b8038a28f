using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NURAPI BlockErase command: sets words of one memory bank to zero on the tag picked by the
    /// select mask (or on the first tag that answers when no mask is given).
    /// </summary>
    public class NurCmdBlockErase : NurCmd
    {
        public const int CMD = 0x40;    /* NUR_CMD_BLKERASE */

        private uint mPasswd;
        private bool mSecured;
        private NurRWSingulationBlock mSb;
        private byte mErBank;
        private uint mErAddress;
        private byte mErWordCount;

        public override int GetTimeout()
        {
            if (timeout == null)
                return mOwner.CommLongTimeoutMilliSec;
            else
                return timeout.Value;
        }

        /// <summary>
        /// Create BlockErase command.
        /// </summary>
        /// <param name="passwd">Access password, used when secured is true.</param>
        /// <param name="secured">True to open the tag's secured state with passwd first.</param>
        /// <param name="sBank">Select memory bank</param>
        /// <param name="sAddress">Select bit address</param>
        /// <param name="sMaskBitLength">Select mask length in bits; 0 for no singulation</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="erBank">Memory bank to erase</param>
        /// <param name="erAddress">Word address to erase from</param>
        /// <param name="erWordCount">Words to erase, at least 1</param>
        public NurCmdBlockErase(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            byte erBank, uint erAddress, byte erWordCount) :
            base(CMD, 0, 18 + NurApi.BitLenToByteLen(sMaskBitLength))
        {
            if (erWordCount == 0)
                throw new NurApiInvalidParameterException("Erase word count is 0", "NurCmdBlockErase");

            mPasswd = passwd;
            mSecured = secured;
            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
            mErBank = erBank;
            mErAddress = erAddress;
            mErWordCount = erWordCount;
        }

        /// <summary>
        /// Serialize payload: flags (0x01 secured | singulation flags), password, singulation
        /// block, bank, word address and word count.
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int startPos = offset;

            offset = mSb.SerializeWithPassword(data, offset, mSecured, mPasswd);

            offset += PacketByte(data, offset, mErBank);
            offset += PacketDword(data, offset, mErAddress);
            offset += PacketByte(data, offset, mErWordCount);

            return offset - startPos;
        }
    }
}
