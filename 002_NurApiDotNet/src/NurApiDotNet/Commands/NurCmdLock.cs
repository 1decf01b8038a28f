/*
 * Builds command 0x36, which changes lock state on memory areas of a tag chosen by a singulation
 * block. Unless raw is set, the constructor turns the caller's memory-area bits and action into
 * the 16-bit lock mask and action words; it rejects a zero mask. SerializePayload then writes
 * flags, password, singulation block and the two words. Without an explicit timeout, the owner's
 * long communication timeout applies.
 */
namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NURAPI LockTag command.
    /// </summary>
    public class NurCmdLock : NurCmd
    {
        public const int CMD = 0x36;  /* LockTagRawCmd */
        private uint mPasswd;
        private bool mNoAccessPwd;
        private NurRWSingulationBlock mSb;
        private uint mMemoryMask;
        private uint mAction;

        public override int GetTimeout()
        {
            if (timeout == null)
                return mOwner.CommLongTimeoutMilliSec;
            else
                return timeout.Value;
        }

        /// <summary>
        /// Create Lock command.
        /// </summary>
        /// <param name="passwd">Password to use.</param>
        /// <param name="secured">True if use specified password or false if access password 0 is used. Use false for unsecured if no access password.</param>
        /// <param name="sBank"></param>
        /// <param name="sAddress"></param>
        /// <param name="sMaskBitLength"></param>
        /// <param name="sMask"></param>
        /// <param name="memoryMask"></param>
        /// <param name="action"></param>
        /// <param name="raw"></param>
        public NurCmdLock(bool secured, uint passwd, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask, uint memoryMask, uint action, bool raw) :
            base(CMD, 0, 18 + sMaskBitLength)
        {
            // The mask bit length must fit in one byte, so anything above 255 is rejected before
            // any field is set.
            if (sMaskBitLength > 0xFF)
                throw new NurApiDotNet.Exceptions.NurApiInvalidParameterException("Mask bit length too big");

            // When secured is false, SerializePayload leaves flag 0x01 clear and sends zero
            // instead of the password.
            this.mNoAccessPwd = !secured;
            // With raw, both words are used exactly as given.
            if ( raw )
            {
                this.mMemoryMask = memoryMask;
                this.mAction = action;
            }
            else
            {
                // Otherwise each bit of memoryMask selects a two-bit pair: 0x01 at shift 0, 0x02
                // at 2, 0x04 at 4, 0x08 at 6 and 0x10 at 8, with action shifted to the same place.
                // For memoryMask 0x06 and action 1 this gives mask 0x3C and action 0x14.
                if ((memoryMask & 0x01) != 0x00)
                {
                    /* KILL - both password sections */
                    mMemoryMask |= 3;
                    mAction |= action;
                }
                if ((memoryMask & 0x02) != 0x00)
                {
                    /* EPC - both EPC memory sections */
                    mMemoryMask |= 0x03 << 2;
                    mAction |= action << 2;
                }
                if ((memoryMask & 0x04) != 0x00)
                {
                    /* TID - both TID memory sections */
                    mMemoryMask |= 0x03 << 4;
                    mAction |= action << 4;
                }
                if ((memoryMask & 0x08) != 0x00)
                {
                    /* User memory */
                    mMemoryMask |= 0x03 << 6;
                    mAction |= action << 6;
                }
                if ((memoryMask & 0x10) != 0x00)
                {
                    /* Access password */
                    mMemoryMask |= 0x03 << 8;
                    mAction |= action << 8;
                }
            }

            // A raw zero mask, or none of the five known bits set, ends here with an exception.
            if (mMemoryMask == 0)
                throw new NurApiDotNet.Exceptions.NurApiInvalidParameterException("Memory mask = 0");

            mPasswd = passwd;

            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
        }

        public override int SerializePayload(byte[] data, int offset)
        {
            int startPos = offset;

            /* Command parameters */
            int flags = 0x00;
            if (!mNoAccessPwd)
                flags |= 0x01;

            flags |= mSb.Flags;
            offset += NurPacket.PacketByte(data, offset, flags);

            // The password dword is always present, holding either the password or zero.
            if (!mNoAccessPwd)
                offset += NurPacket.PacketDword(data, offset, mPasswd);
            else
                offset += NurPacket.PacketDword(data, offset, 0);

            offset = mSb.Serialize(data, offset);

            // The byte 4 comes before the two 16-bit words, which together take 4 bytes.
            offset += NurPacket.PacketByte(data, offset, 4);
            offset += NurPacket.PacketWord(data, offset, (int)mMemoryMask);
            offset += NurPacket.PacketWord(data, offset, (int)mAction);

            return offset - startPos;
        }
    }
}
