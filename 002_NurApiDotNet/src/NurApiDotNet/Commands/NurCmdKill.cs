namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Nur KillTag command.
    /// </summary>
    public class NurCmdKill : NurCmd
    {
        public const int CMD = 0x37;    /* KillTagRawCmd */
        private NurRWSingulationBlock mSb;
        private uint mPasswd;

        public override int GetTimeout()
        {
            if (timeout == null)
                return mOwner.CommLongTimeoutMilliSec;
            else
                return timeout.Value;
        }

        public NurCmdKill(uint passwd, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask) :
            base(CMD, 0, 13 + NurApi.BitLenToByteLen(sMaskBitLength))
        {
            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
            this.mPasswd = passwd;
        }

        /// <summary>
        /// Serialize payload.
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int pos = offset;

            // Bit 0x01 tells the module a password follows; the singulation block flags are merged
            // into the same byte.
            int flags = mSb.Flags | 0x01; // 0x01 = Kill command parameters
            pos += NurPacket.PacketByte(data, pos, flags);

            pos += NurPacket.PacketDword(data, pos, mPasswd);

            // Serialize returns the new absolute position, not a byte count, so it is assigned
            // rather than added.
            pos = mSb.Serialize(data, pos);

            return pos - offset;
        }
    }
}
