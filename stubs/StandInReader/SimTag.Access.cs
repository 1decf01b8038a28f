// Stand-in reader (not part of the product): a simulated tag's access state (lock bits, block
// permalocks, inventoried flags) and its word-level memory access under those rules.
using System;
using NurApiDotNet;

namespace StandIn
{
    public partial class SimTag
    {
        // Lock areas, in the order of the Gen2 lock mask and action bit pairs (pair 0 = bits 0-1).
        public const int AREA_USER = 0;
        public const int AREA_TID = 1;
        public const int AREA_EPC = 2;
        public const int AREA_ACCESS_PWD = 3;
        public const int AREA_KILL_PWD = 4;

        // Bits of one area's lock pair: the password lock (high bit) and the permanent bit (low).
        public const int LOCK_PWD = 2;
        public const int LOCK_PERMA = 1;

        /// <summary>
        /// Words per USER block that a block permalock covers.
        /// </summary>
        public const int PERMALOCK_BLOCK_WORDS = 1;

        /// <summary>
        /// Lock pair of each area (LOCK_PWD | LOCK_PERMA bits), indexed by AREA_*.
        /// </summary>
        public int[] LockBits = new int[5];

        /// <summary>
        /// Permalocked USER blocks, one per PERMALOCK_BLOCK_WORDS words.
        /// </summary>
        public bool[] PermalockedBlocks = new bool[64 / 2 / PERMALOCK_BLOCK_WORDS];

        /// <summary>
        /// Inventoried flag of each session S0..S3.
        /// </summary>
        public InventoryTarget[] Inventoried = new InventoryTarget[4];

        public uint KillPassword => Password(0);

        public uint AccessPassword => Password(2);

        /// <summary>
        /// Words in a bank.
        /// </summary>
        public int BankWords(int bank)
        {
            return Banks[bank].Length / 2;
        }

        /// <summary>
        /// Lock area that holds a word of a bank.
        /// </summary>
        public static int AreaOf(int bank, int word)
        {
            switch (bank)
            {
                case 0: return word < 2 ? AREA_KILL_PWD : AREA_ACCESS_PWD;
                case 1: return AREA_EPC;
                case 2: return AREA_TID;
                default: return AREA_USER;
            }
        }

        /// <summary>
        /// Tells whether a word may be read: only the passwords have a read lock.
        /// </summary>
        public bool CanRead(int bank, int word, bool securedState)
        {
            if (bank != 0)
                return true;
            int l = LockBits[AreaOf(bank, word)];
            if ((l & LOCK_PWD) == 0)
                return true;
            return (l & LOCK_PERMA) == 0 && securedState;
        }

        /// <summary>
        /// Tells whether a word may be written: a password-locked area only in the secured state,
        /// a permanently locked area or a permalocked USER block never.
        /// </summary>
        public bool CanWrite(int bank, int word, bool securedState)
        {
            int l = LockBits[AreaOf(bank, word)];
            if ((l & LOCK_PWD) != 0 && ((l & LOCK_PERMA) != 0 || !securedState))
                return false;
            if (bank == 3 && PermalockedBlocks[word / PERMALOCK_BLOCK_WORDS])
                return false;
            return true;
        }

        /// <summary>
        /// Reads count words (0 = to the end of the bank) from word address; null when the range
        /// runs past the bank or a word is read locked.
        /// </summary>
        public byte[] ReadWords(int bank, uint address, int count, bool securedState)
        {
            int words = BankWords(bank);
            if (address >= words)
                return null;
            int a = (int)address;
            if (count == 0)
                count = words - a;
            if (a + count > words)
                return null;
            for (int w = a; w < a + count; w++)
            {
                if (!CanRead(bank, w, securedState))
                    return null;
            }
            byte[] data = new byte[count * 2];
            Array.Copy(Banks[bank], a * 2, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Writes data (whole words) at word address, one block of blockWords words (0 = all) at a
        /// time; a block with a word that may not be written stops it, the blocks before it stay
        /// written. Returns false when refused or past the end of the bank.
        /// </summary>
        public bool WriteWords(int bank, uint address, byte[] data, int blockWords, bool securedState)
        {
            int count = data.Length / 2;
            if ((long)address + count > BankWords(bank))
                return false;
            int a = (int)address;
            if (blockWords <= 0)
                blockWords = count;
            for (int start = 0; start < count; start += blockWords)
            {
                int n = Math.Min(blockWords, count - start);
                for (int w = 0; w < n; w++)
                {
                    if (!CanWrite(bank, a + start + w, securedState))
                        return false;
                }
                Array.Copy(data, start * 2, Banks[bank], (a + start) * 2, n * 2);
            }
            return true;
        }

        /// <summary>
        /// Applies a Gen2 lock (mask and action words, a bit pair per area). A change to an area
        /// whose permanent bit is set refuses the whole lock, which then changes nothing.
        /// </summary>
        public bool Lock(int mask, int action)
        {
            int[] next = new int[LockBits.Length];
            for (int area = 0; area < LockBits.Length; area++)
            {
                int m = (mask >> (2 * area)) & 3;
                int cur = LockBits[area];
                next[area] = (cur & ~m) | ((action >> (2 * area)) & m);
                if ((cur & LOCK_PERMA) != 0 && next[area] != cur)
                    return false;
            }
            LockBits = next;
            return true;
        }
    }
}
