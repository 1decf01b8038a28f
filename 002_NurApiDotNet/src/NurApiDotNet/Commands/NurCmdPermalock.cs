using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NURAPI BlockPermalock command: reads the permalock states of memory blocks, or permalocks
    /// the blocks a mask marks. Blocks are addressed in groups of 16: addr is the first group and
    /// range the number of groups; each group is one ushort whose bit 15 is its first block.
    /// Permalocked blocks can no longer be written; a permalock cannot be undone.
    /// </summary>
    public class NurCmdPermalock : NurCmdWithResp<NurApi.PermalockResp>
    {
        public const int CMD = 0x44;    /* NUR_CMD_PERMALOCK */

        private uint mPasswd;
        private bool mSecured;
        private NurRWSingulationBlock mSb;
        private byte mBank;
        private uint mAddr;
        private byte mRange;
        private ushort[] mLockMask;
        private NurApi.PermalockResp mResp;

        public override int GetTimeout()
        {
            if (timeout == null)
                return mOwner.CommLongTimeoutMilliSec;
            else
                return timeout.Value;
        }

        /// <summary>
        /// Lock states read by the read form; null after the lock form.
        /// </summary>
        public override NurApi.PermalockResp GetResponse()
        {
            return mResp;
        }

        /// <summary>
        /// Create a permalock state read.
        /// </summary>
        /// <param name="passwd">Access password, used when secured is true.</param>
        /// <param name="secured">True to open the tag's secured state with passwd first.</param>
        /// <param name="sBank">Select memory bank</param>
        /// <param name="sAddress">Select bit address</param>
        /// <param name="sMaskBitLength">Select mask length in bits; 0 for no singulation</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="bank">Memory bank whose blocks are read</param>
        /// <param name="addr">First 16-block group</param>
        /// <param name="range">Number of 16-block groups, 1 to 255</param>
        public NurCmdPermalock(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            uint bank, uint addr, uint range) :
            this(passwd, secured, sBank, sAddress, sMaskBitLength, sMask, bank, addr, range, null)
        {
        }

        /// <summary>
        /// Create a block permalock; with a null lockMask it reads the states instead.
        /// </summary>
        /// <param name="lockMask">One ushort per group; a set bit permalocks its block (bit 15 = first block of the group).</param>
        public NurCmdPermalock(uint passwd, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            uint bank, uint addr, uint range, ushort[] lockMask) :
            base(CMD, 0, 19 + NurApi.BitLenToByteLen(sMaskBitLength) + 2 * (int)System.Math.Min(range, 255u))
        {
            if (range < 1 || range > 255)
                throw new NurApiInvalidParameterException("Range must be 1 to 255 groups", "NurCmdPermalock");
            if (bank > 3)
                throw new NurApiInvalidParameterException("Invalid memory bank", "NurCmdPermalock");
            if (lockMask != null && lockMask.Length < range)
                throw new NurApiInvalidParameterException("Lock mask shorter than range", "NurCmdPermalock");

            mPasswd = passwd;
            mSecured = secured;
            mSb = new NurRWSingulationBlock(sBank, sAddress, sMaskBitLength, sMask);
            mBank = (byte)bank;
            mAddr = addr;
            mRange = (byte)range;
            mLockMask = lockMask;
        }

        /// <summary>
        /// Serialize payload: flags (0x01 secured | singulation flags), password, singulation
        /// block, lock byte (0 read, 1 lock), bank, group address, range and, to lock, the mask
        /// words.
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int startPos = offset;

            offset = mSb.SerializeWithPassword(data, offset, mSecured, mPasswd);

            offset += PacketByte(data, offset, (mLockMask != null) ? 1 : 0);
            offset += PacketByte(data, offset, mBank);
            offset += PacketDword(data, offset, mAddr);
            offset += PacketByte(data, offset, mRange);
            if (mLockMask != null)
            {
                for (int i = 0; i < mRange; i++)
                    offset += PacketWord(data, offset, mLockMask[i]);
            }

            return offset - startPos;
        }

        /// <summary>
        /// A read's reply holds one word per group.
        /// </summary>
        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status != NurApi.SUCCESS || mLockMask != null)
                return;
            mResp = new NurApi.PermalockResp();
            mResp.bank = mBank;
            mResp.from = mAddr;
            mResp.nBlocks = dataLen / 2;
            mResp.lockStates = new ushort[mResp.nBlocks];
            for (int i = 0; i < mResp.nBlocks; i++)
                mResp.lockStates[i] = (ushort)NurPacket.BytesToWord(data, offset + i * 2);
        }
    }
}
