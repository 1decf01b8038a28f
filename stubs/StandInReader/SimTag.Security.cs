// Stand-in reader (not part of the product): a simulated tag's security features: its AES-128
// key and TAM replies, Gen2 version 2 untraceable state, NXP EAS / read-protect flags, Monza QT
// flags and custom exchange replies.
using System;
using System.Security.Cryptography;

namespace StandIn
{
    public partial class SimTag
    {
        // Gen2 tag error codes this tag answers.
        public const int TAG_ERROR_NOT_SUPPORTED = 0x01;
        public const int TAG_ERROR_MEMORY_OVERRUN = 0x03;

        // TAM confirmation code, first two bytes of every TAM reply block.
        private const int C_TAM_HI = 0x96, C_TAM_LO = 0xC5;

        private static readonly RandomNumberGenerator sRng = RandomNumberGenerator.Create();

        /// <summary>
        /// The tag's AES-128 key, random per tag; the tag answers TAM with it for any key id.
        /// </summary>
        public byte[] AesKey = RandomBytes(16);

        /// <summary>
        /// NXP EAS flag: the tag answers the EAS alarm.
        /// </summary>
        public bool Eas;

        /// <summary>
        /// NXP read protect: the tag gives its memory only in the secured state.
        /// </summary>
        public bool ReadProtected;

        /// <summary>
        /// Monza QT flags: reduced range and public memory profile.
        /// </summary>
        public bool QtReduce;
        public bool QtPublicMemory;

        /// <summary>
        /// Gen2 version 2 untraceable state: U bit, hidden User memory, TID and range policies.
        /// </summary>
        public bool UntraceableU;
        public bool UserHidden;
        public int TidPolicy;
        public int RangePolicy;

        // EPC length in words before the EPC was hidden; -1 while the EPC is not hidden.
        private int mStoredEpcWords = -1;

        /// <summary>
        /// Applies an Untraceable command. Hiding the EPC lowers the PC word's length field to
        /// epcWordLen, so the tag shows (and inventories with) that many EPC words; the memory
        /// stays and unhiding brings the stored length back.
        /// </summary>
        /// <returns>False, changing nothing, when a value is out of range.</returns>
        public bool Untraceable(bool setU, bool hideEpc, int epcWordLen, int tidPolicy, bool hideUser, int rangePolicy)
        {
            int storedWords = (mStoredEpcWords >= 0) ? mStoredEpcWords : EpcWords;
            if (tidPolicy > 2 || rangePolicy > 2 || (hideEpc && epcWordLen > storedWords))
                return false;

            if (hideEpc)
            {
                mStoredEpcWords = storedWords;
                EpcWords = epcWordLen;
            }
            else if (mStoredEpcWords >= 0)
            {
                EpcWords = mStoredEpcWords;
                mStoredEpcWords = -1;
            }
            UntraceableU = setU;
            UserHidden = hideUser;
            TidPolicy = tidPolicy;
            RangePolicy = rangePolicy;
            return true;
        }

        // The PC word's EPC length field (words).
        private int EpcWords
        {
            get { return Banks[1][2] >> 3; }
            set { Banks[1][2] = (byte)((value << 3) | (Banks[1][2] & 0x07)); }
        }

        /// <summary>
        /// Tells whether User memory may be read: always in the secured state, otherwise only
        /// when it is neither hidden nor read protected.
        /// </summary>
        public bool UserReadable(bool secured)
        {
            return secured || (!UserHidden && !ReadProtected);
        }

        /// <summary>
        /// Bits of User memory from bitAddress on, most significant bit first; null when they
        /// run past its end.
        /// </summary>
        public byte[] ReadUserBits(int bitAddress, int bitCount)
        {
            if (bitAddress + bitCount > Banks[3].Length * 8)
                return null;
            return CopyBits(Banks[3], bitAddress, bitCount);
        }

        /// <summary>
        /// Answers an Authenticate message of crypto suite csi.
        /// TAM1 (96 bits, byte 0 bit 0x20 clear): one block AES-ECB(C_TAM, TRnd32, challenge bytes
        /// 2..11). TAM2 (120 bits, bit 0x20 set): that block, then blockCount 64-bit blocks of the
        /// memory mpi gives (0 EPC, 1 TID, 2 User) from block offset on: plain for protection
        /// mode 0, zero-padded to whole AES blocks and AES-CBC encrypted, chained from the first
        /// reply block, for mode 1.
        /// </summary>
        /// <returns>The reply, or null with tagError set.</returns>
        public byte[] Authenticate(int csi, byte[] msg, int msgBits, out int tagError)
        {
            tagError = 0;
            bool tam2 = (msg.Length > 0) && (msg[0] & 0x20) != 0;
            if (csi != 0 || (!tam2 && msgBits != 96) || (tam2 && msgBits != 120))
            {
                tagError = TAG_ERROR_NOT_SUPPORTED;
                return null;
            }

            byte[] plain = new byte[16];
            plain[0] = C_TAM_HI;
            plain[1] = C_TAM_LO;
            Array.Copy(RandomBytes(4), 0, plain, 2, 4);
            Array.Copy(msg, 2, plain, 6, 10);
            byte[] first = Encrypt(CipherMode.ECB, null, plain);
            if (!tam2)
                return first;

            int mpi = msg[12] >> 4;
            int offset = ((msg[12] & 0x0F) << 8) | msg[13];
            int blockCount = (msg[14] >> 4) + 1;
            int protMode = msg[14] & 0x0F;
            if (mpi > 2 || protMode > 1)
            {
                tagError = TAG_ERROR_NOT_SUPPORTED;
                return null;
            }
            byte[] bank = Banks[mpi + 1];
            if ((offset + blockCount) * 8 > bank.Length)
            {
                tagError = TAG_ERROR_MEMORY_OVERRUN;
                return null;
            }

            byte[] data;
            if (protMode == 0)
            {
                data = new byte[blockCount * 8];
                Array.Copy(bank, offset * 8, data, 0, data.Length);
            }
            else
            {
                byte[] padded = new byte[(blockCount * 8 + 15) / 16 * 16];
                Array.Copy(bank, offset * 8, padded, 0, blockCount * 8);
                data = Encrypt(CipherMode.CBC, first, padded);
            }
            byte[] reply = new byte[16 + data.Length];
            Array.Copy(first, reply, 16);
            Array.Copy(data, 0, reply, 16, data.Length);
            return reply;
        }

        /// <summary>
        /// Answers a custom exchange: the tag replies with the bits it was sent, repeated to
        /// replyBits bits.
        /// </summary>
        public byte[] Exchange(byte[] tx, int txBits, int replyBits)
        {
            byte[] reply = new byte[(replyBits + 7) / 8];
            for (int i = 0; i < replyBits; i++)
            {
                int src = i % txBits;
                if (((tx[src / 8] >> (7 - src % 8)) & 1) != 0)
                    reply[i / 8] |= (byte)(0x80 >> (i % 8));
            }
            return reply;
        }

        /// <summary>
        /// A fresh 16-bit handle (RN16).
        /// </summary>
        public int NewHandle()
        {
            byte[] b = RandomBytes(2);
            return (b[0] << 8) | b[1];
        }

        /// <summary>
        /// bitCount bits of src from bitAddress on, most significant bit first.
        /// </summary>
        public static byte[] CopyBits(byte[] src, int bitAddress, int bitCount)
        {
            byte[] dst = new byte[(bitCount + 7) / 8];
            for (int i = 0; i < bitCount; i++)
            {
                int bit = bitAddress + i;
                if (((src[bit / 8] >> (7 - bit % 8)) & 1) != 0)
                    dst[i / 8] |= (byte)(0x80 >> (i % 8));
            }
            return dst;
        }

        private byte[] Encrypt(CipherMode mode, byte[] iv, byte[] input)
        {
            using (Aes aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = mode;
                aes.Padding = PaddingMode.None;
                aes.Key = AesKey;
                if (iv != null)
                    aes.IV = iv;
                using (ICryptoTransform enc = aes.CreateEncryptor())
                    return enc.TransformFinalBlock(input, 0, input.Length);
            }
        }

        private static byte[] RandomBytes(int count)
        {
            byte[] b = new byte[count];
            lock (sRng)
                sRng.GetBytes(b);
            return b;
        }
    }
}
