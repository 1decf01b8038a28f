// Stand-in reader (not part of the product): the tag access commands (read, write, block write,
// erase, custom read and write, lock, kill, block permalock, reset to target) run on the
// simulated tags under their passwords, lock bits and permalocked blocks.
using System.Collections.Generic;
using NurApiDotNet;
using NurApiDotNet.Commands;

namespace StandIn
{
    public partial class StandInReader
    {
        // Gen2 opcodes (8 bits, 2-bit bank field) the simulated tags answer to in a custom read
        // or write; other opcodes are unknown to them.
        private const int GEN2_OP_READ = 0xC2;
        private const int GEN2_OP_WRITE = 0xC3;
        private const int GEN2_OP_BLOCKWRITE = 0xC7;

        // Flag bit of the access commands: the password that follows opens the secured state.
        private const int ACCESS_SECURED_FLAG = 0x01;

        private void RegisterAccess()
        {
            mHandlers[NurCmdReadTag.CMD] = RunRead;
            // Write sends one word per tag command, BlockWrite all words at once, BlockWriteEx
            // blocks of the size given after the data.
            mHandlers[NurCmdWriteTag.CMD] = r => RunWrite(r, 1, false);
            mHandlers[NurCmdBlockWrite.CMD] = r => RunWrite(r, 0, false);
            mHandlers[NurCmdBlockWriteEx.CMD] = r => RunWrite(r, 0, true);
            mHandlers[NurCmdBlockErase.CMD] = RunErase;
            mHandlers[NurCmdCustomReadTag.CMD] = RunCustomRead;
            mHandlers[NurCmdCustomWriteTag.CMD] = RunCustomWrite;
            mHandlers[NurCmdLock.CMD] = RunLock;
            mHandlers[NurCmdKill.CMD] = RunKill;
            mHandlers[NurCmdPermalock.CMD] = RunPermalock;
            mHandlers[NurCmdResetTarget.CMD] = RunResetTarget;
        }

        /// <summary>
        /// The tag an access command works on and whether it is in the secured state, or the
        /// error answer when there is none.
        /// </summary>
        private class TagAccess
        {
            public SimTag Tag;
            public bool Secured;
            public Answer Error;
        }

        /// <summary>
        /// Reads the head of an access command (flags, password, singulation block), takes the
        /// first matching live tag and opens it: with the secured flag the password must be the
        /// tag's access password; without it the tag is secured only when its access password is 0.
        /// </summary>
        private TagAccess OpenTagAccess(Request r)
        {
            int flags = r.Byte();
            uint passwd = r.Dword();
            List<SimTag> found = ReadSelection(r, flags);
            TagAccess acc = new TagAccess();
            if (found.Count == 0)
            {
                acc.Error = Answer.Error(STATUS_NO_TAG);
                return acc;
            }
            acc.Tag = found[0];
            if (!Admits(acc.Tag, flags, passwd))
                acc.Error = Answer.Error(STATUS_WRONG_PASSWORD);
            acc.Secured = (flags & ACCESS_SECURED_FLAG) != 0 ? acc.Error == null : acc.Tag.AccessPassword == 0;
            return acc;
        }

        // A secured access needs the tag's access password.
        private static bool Admits(SimTag t, int flags, uint passwd)
        {
            return (flags & ACCESS_SECURED_FLAG) == 0 || t.AccessPassword == passwd;
        }

        private static Answer AccessDone()
        {
            return Answer.Ok(new byte[0]);
        }

        private Answer RunRead(Request r)
        {
            TagAccess acc = OpenTagAccess(r);
            if (acc.Error != null)
                return acc.Error;
            int bank = r.Byte();
            uint address = r.Dword();
            int words = r.Byte();
            return AccessReadWords(acc, bank, address, words);
        }

        private static Answer AccessReadWords(TagAccess acc, int bank, uint address, int words)
        {
            if (bank > 3)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            byte[] data = acc.Tag.ReadWords(bank, address, words, acc.Secured);
            return data == null ? Answer.Error(STATUS_TAG_ERROR) : Answer.Ok(data);
        }

        private Answer RunWrite(Request r, int blockWords, bool blockSizeFollows)
        {
            TagAccess acc = OpenTagAccess(r);
            if (acc.Error != null)
                return acc.Error;
            int bank = r.Byte();
            uint address = r.Dword();
            int words = r.Byte();
            byte[] data = r.Bytes(words * 2);
            if (blockSizeFollows)
                blockWords = r.Byte();
            return AccessWriteWords(acc, bank, address, data, blockWords);
        }

        private static Answer AccessWriteWords(TagAccess acc, int bank, uint address, byte[] data, int blockWords)
        {
            if (bank > 3 || data.Length == 0)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            if (!acc.Tag.WriteWords(bank, address, data, blockWords, acc.Secured))
                return Answer.Error(STATUS_TAG_ERROR);
            return AccessDone();
        }

        private Answer RunErase(Request r)
        {
            TagAccess acc = OpenTagAccess(r);
            if (acc.Error != null)
                return acc.Error;
            int bank = r.Byte();
            uint address = r.Dword();
            int words = r.Byte();
            return AccessWriteWords(acc, bank, address, new byte[words * 2], 0);
        }

        /// <summary>
        /// Reads the opcode fields of a custom read or write; false when the bank does not fit its
        /// field.
        /// </summary>
        private static bool ReadCustomOp(Request r, out int op, out int bank)
        {
            uint cmd = r.Dword();
            int cmdBits = r.Byte();
            bank = r.Byte();
            int bankBits = r.Byte();
            // The simulated tags know only the Gen2 commands: 8-bit opcode, 2-bit bank field.
            op = (cmdBits == 8 && bankBits == 2) ? (int)cmd : -1;
            return bankBits <= 8 && bank < (1 << bankBits);
        }

        private Answer RunCustomRead(Request r)
        {
            TagAccess acc = OpenTagAccess(r);
            if (acc.Error != null)
                return acc.Error;
            int op, bank;
            bool bankFits = ReadCustomOp(r, out op, out bank);
            uint address = r.Dword();
            int words = r.Byte();
            if (!bankFits)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            if (op != GEN2_OP_READ)
                return Answer.Error(STATUS_TAG_ERROR);
            return AccessReadWords(acc, bank, address, words);
        }

        private Answer RunCustomWrite(Request r)
        {
            TagAccess acc = OpenTagAccess(r);
            if (acc.Error != null)
                return acc.Error;
            int op, bank;
            bool bankFits = ReadCustomOp(r, out op, out bank);
            uint address = r.Dword();
            int words = r.Byte();
            byte[] data = r.Bytes(words * 2);
            if (!bankFits)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            if (op == GEN2_OP_WRITE)
                return AccessWriteWords(acc, bank, address, data, 1);
            if (op == GEN2_OP_BLOCKWRITE)
                return AccessWriteWords(acc, bank, address, data, 0);
            return Answer.Error(STATUS_TAG_ERROR);
        }

        /// <summary>
        /// Lock: length byte (4), mask word, action word. The tag must be in the secured state.
        /// </summary>
        private Answer RunLock(Request r)
        {
            TagAccess acc = OpenTagAccess(r);
            if (acc.Error != null)
                return acc.Error;
            if (r.Byte() != 4)
                return Answer.Error(STATUS_INVALID_LENGTH);
            int mask = r.Word();
            int action = r.Word();
            if (!acc.Secured || !acc.Tag.Lock(mask, action))
                return Answer.Error(STATUS_TAG_ERROR);
            return AccessDone();
        }

        /// <summary>
        /// Kill: flags, kill password, singulation block. A tag whose kill password is 0 cannot
        /// be killed.
        /// </summary>
        private Answer RunKill(Request r)
        {
            int flags = r.Byte();
            uint killPasswd = r.Dword();
            List<SimTag> found = ReadSelection(r, flags);
            if (found.Count == 0)
                return Answer.Error(STATUS_NO_TAG);
            SimTag t = found[0];
            if (t.KillPassword == 0)
                return Answer.Error(STATUS_TAG_ERROR);
            if (killPasswd != t.KillPassword)
                return Answer.Error(STATUS_WRONG_PASSWORD);
            t.Killed = true;
            return AccessDone();
        }

        /// <summary>
        /// Block permalock: lock byte (0 read, 1 lock), bank, 16-block group address, group count
        /// and, to lock, one mask word per group (bit 15 = first block). Only USER blocks, in the
        /// secured state.
        /// </summary>
        private Answer RunPermalock(Request r)
        {
            TagAccess acc = OpenTagAccess(r);
            if (acc.Error != null)
                return acc.Error;
            bool doLock = r.Byte() != 0;
            int bank = r.Byte();
            uint group = r.Dword();
            int range = r.Byte();
            int[] mask = new int[doLock ? range : 0];
            for (int i = 0; i < mask.Length; i++)
                mask[i] = r.Word();

            bool[] blocks = acc.Tag.PermalockedBlocks;
            int groups = (blocks.Length + 15) / 16;
            if (!acc.Secured || bank != 3 || range == 0 || group + (long)range > groups)
                return Answer.Error(STATUS_TAG_ERROR);

            if (doLock)
            {
                // A mask bit past the last block refuses the whole lock before any block changes.
                for (int g = 0; g < range; g++)
                    for (int bit = 0; bit < 16; bit++)
                        if ((mask[g] & (0x8000 >> bit)) != 0 && ((int)group + g) * 16 + bit >= blocks.Length)
                            return Answer.Error(STATUS_TAG_ERROR);
                for (int g = 0; g < range; g++)
                    for (int bit = 0; bit < 16; bit++)
                        if ((mask[g] & (0x8000 >> bit)) != 0)
                            blocks[((int)group + g) * 16 + bit] = true;
                return AccessDone();
            }

            Packet states = new Packet();
            for (int g = 0; g < range; g++)
            {
                int word = 0;
                for (int bit = 0; bit < 16; bit++)
                {
                    int block = ((int)group + g) * 16 + bit;
                    if (block < blocks.Length && blocks[block])
                        word |= 0x8000 >> bit;
                }
                states.Word(word);
            }
            return Answer.Ok(states);
        }

        /// <summary>
        /// Reset to target: session byte, target byte (0 = A, 1 = B); every live tag's inventoried
        /// flag of that session is set.
        /// </summary>
        private Answer RunResetTarget(Request r)
        {
            int session = r.Byte();
            int target = r.Byte();
            if (session > 3 || target > 1)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            foreach (SimTag t in Tags)
            {
                if (!t.Killed)
                    t.Inventoried[session] = (target == 0) ? InventoryTarget.A : InventoryTarget.B;
            }
            return AccessDone();
        }
    }
}
