/*
 * Runs an inventory limited to tags that match one select mask and parses the tag-count summary.
 * One constructor always uses 4-byte addressing. The other can turn on extended addressing, which
 * sets flag bit 1 and adds a zero dword after the address. SerializePayload writes Q, session and
 * rounds, then a length-prefixed singulation block. DeserializePayload reads the same summary
 * layout as the other inventory commands.
 */
using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    public class NurCmdInventorySelect : NurCmdWithResp<NurApi.InventoryResponse>
    {
        public const int CMD = 0x32;
		public override int GetTimeout()
		{
			if (timeout.HasValue == false)
			{
				return mOwner.CommLongTimeoutMilliSec;
			}
			return timeout.Value;
		}

		public override NurApi.InventoryResponse GetResponse()
		{
			return this.mResp;
		}

		int mRounds;
        int mQ;
        int mSession;
        /// <summary>
        /// Bit 0 inverts the select and bit 1 turns on extended addressing; SerializePayload reads
        /// bit 1 both to size the block and to add the extra dword.
        /// </summary>
        byte mFlags;
        byte mSbBank;
        uint mSbAddress;
        int mSbMaskBitLength;
        byte[] mSbMask = null;
        NurApi.InventoryResponse mResp = new NurApi.InventoryResponse();

        /// <summary>
        /// Payload size is 11 plus the mask bytes: Q, session, rounds, length byte, bank, flags,
        /// address dword and bit-length byte. Example: a 32-bit mask gives 11 + 4 = 15.
        /// </summary>
        public NurCmdInventorySelect(int rounds, int Q, int session, bool invertSelect,
              byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask) :
            base(CMD, 0, 11 + NurApi.BitLenToByteLen(sMaskBitLength))
        {
            this.mRounds = rounds;
            this.mQ = Q;
            this.mSession = session;
            this.mFlags = 0;
            if (invertSelect)
            {
                this.mFlags |= 0x01;
            }
            this.mSbBank = sBank;
            this.mSbAddress = sAddress;
            this.mSbMaskBitLength = sMaskBitLength;
            this.mSbMask = sMask;
        }

        /// <summary>
        /// Same count as the first constructor, but the address part takes 8 bytes when extended,
        /// and a partial mask byte is rounded up. Example: extended with a 20-bit mask gives 7 + 8
        /// + 3 = 18.
        /// </summary>
        private static int ComputeBaseParam(bool extendedAddressing, int sbMaskBitLength)
        {
            return 7 + 
                (extendedAddressing ? 8 : 4) 
                + (sbMaskBitLength / 8) + (((sbMaskBitLength % 8) != 0) ? 1 : 0);
        }

        public NurCmdInventorySelect(int rounds, int Q, int session, bool invertSelect, bool extendedAddressing, 
            byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask) :
            base(CMD, 0, ComputeBaseParam(extendedAddressing, sMaskBitLength))
        {
            this.mRounds = rounds;
            this.mQ = Q;
            this.mSession = session;
            this.mFlags = 0;
            if (invertSelect)
            {
                this.mFlags = 0x01;
            }
            if (extendedAddressing)
            {
                this.mFlags |= 0x02;
            }
            this.mSbBank = sBank;
            this.mSbAddress = sAddress;
            this.mSbMaskBitLength = sMaskBitLength;
            this.mSbMask = sMask;
        }

        public override int SerializePayload(byte[] data, int offset)
        {
            // The singulation-parameter length counts bank, flags, a 4-byte address (8 bytes with
            // extended addressing), the bit-length byte and the mask bytes. Example: a 20-bit mask
            // gives 7 + 3 = 10.
            int sbParamLen = 7 + ((mFlags & 0x02) != 0 ? 4 : 0) + (mSbMaskBitLength / 8) + (((mSbMaskBitLength % 8) != 0) ? 1 : 0);
            int startOffset = offset;

            offset += PacketByte(data, offset, mQ);
            offset += PacketByte(data, offset, mSession);
            offset += PacketByte(data, offset, mRounds);

            offset += PacketByte(data, offset, sbParamLen);
            offset += PacketByte(data, offset, mSbBank);
            offset += PacketByte(data, offset, mFlags);
            // With extended addressing, the 32-bit address is followed by a zero dword, filling an
            // 8-byte address field.
            offset += PacketDword(data, offset, mSbAddress);
            if ((mFlags & 0x02) != 0)
                offset += PacketDword(data, offset, 0);
            offset += PacketByte(data, offset, mSbMaskBitLength);
            offset += PacketBytes(data, offset, mSbMask);

            return offset - startOffset;
        }

        /// <summary>
        /// Status 32 is turned into success. Other failures leave mResp unchanged, and success
        /// reads an 8-byte summary: found word, in-memory word, rounds byte, collisions word, Q
        /// byte.
        /// </summary>
        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status == 32)
            {
                // Possibly responded too fast, early response
                status = 0;
            }

            if (status != 0)
            {
                return;
            }

            mResp.numTagsFound = NurPacket.BytesToWord(data, offset);
            offset += 2;
            mResp.numTagsMem = NurPacket.BytesToWord(data, offset);
            offset += 2;
            mResp.roundsDone = NurPacket.BytesToByte(data, offset++);
            mResp.collisions = NurPacket.BytesToWord(data, offset);
            offset += 2;

            mResp.Q = NurPacket.BytesToByte(data, offset);
        }
    }
}
