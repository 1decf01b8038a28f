using NurApiDotNet.Commands;
using NurApiDotNet.Exceptions;

namespace NurApiDotNet
{
    public partial class NurApi
    {
        /// <summary>
        /// When true, WriteTag, WriteSingulatedTag and WriteTagByEPC send their data to the tag
        /// with the BlockWrite command (all words in one block) instead of Write. False by default.
        /// </summary>
        public bool UseBlockWrite
        {
            get { return mUseBlockWrite; }
            set { mUseBlockWrite = value; }
        }

        /// <summary>
        /// Read a singulated tag's permalock status.
        /// Blocks are counted in groups of 16; each returned ushort holds one group, its bit 15
        /// being the group's first block, and a set bit marks a permalocked block.
        /// </summary>
        /// <param name="password">Access password to tag</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="sBank">Select tag memory bank</param>
        /// <param name="sAddress">Select tag memory bank bit address</param>
        /// <param name="sMaskBitLength">Select mask length in bits</param>
        /// <param name="sMask">Select mask</param>
        /// <param name="bank">Read bank select (user, TID or EPC)</param>
        /// <param name="addr">First 16-block group to read</param>
        /// <param name="range">Number of 16-block groups to read</param>
        /// <returns>One lock state word per group.</returns>
        public ushort[] ReadPermalockSingulated(uint password, bool secured, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask,
            uint bank, uint addr, uint range)
        {
            var cmd = new NurCmdPermalock(password, secured, sBank, sAddress, sMaskBitLength, sMask, bank, addr, range);
            return cmd.Execute(this).lockStates;
        }

        /// <summary>
        /// Read the permalock status of the tag with the given EPC.
        /// </summary>
        /// <param name="password">Access password to tag</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="epc">EPC identifying the tag</param>
        /// <param name="bank">Read bank select (user, TID or EPC)</param>
        /// <param name="addr">First 16-block group to read</param>
        /// <param name="range">Number of 16-block groups to read</param>
        /// <returns>One lock state word per group, bit 15 = the group's first block.</returns>
        public ushort[] ReadPermalockByEPC(uint password, bool secured, byte[] epc, uint bank, uint addr, uint range)
        {
            return ReadPermalockSingulated(password, secured, 1, NUR_DC_RXLF80k, epc.Length * 8, epc, bank, addr, range);
        }

        /// <summary>
        /// Permanently lock blocks of the tag with the given EPC against writing.
        /// This cannot be undone.
        /// </summary>
        /// <param name="password">Access password to tag</param>
        /// <param name="secured">Use secured communication</param>
        /// <param name="epc">EPC identifying the tag</param>
        /// <param name="bank">Bank whose blocks are locked</param>
        /// <param name="addr">First 16-block group</param>
        /// <param name="range">Number of 16-block groups</param>
        /// <param name="lockMask">One word per group; a set bit locks its block (bit 15 = the group's first block).</param>
        public void BlockPermalockByEPC(uint password, bool secured, byte[] epc, uint bank, uint addr, uint range, ushort[] lockMask)
        {
            if (lockMask == null)
                throw new NurApiInvalidParameterException("Lock mask is NULL", "BlockPermalockByEPC");
            var cmd = new NurCmdPermalock(password, secured, 1, NUR_DC_RXLF80k, epc.Length * 8, epc, bank, addr, range, lockMask);
            cmd.Execute(this);
        }
    }
}
