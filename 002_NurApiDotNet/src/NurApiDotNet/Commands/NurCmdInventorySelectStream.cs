/*
 * Builds command 0x32, which starts an inventory stream filtered by a select on a tag memory bank,
 * with STREAM_FLAG always added to the select flags. The constructors only store values and derive
 * the select flags. All range checks run in SerializePayload, so bad arguments throw only when the
 * packet is built. The payload is Q, session and rounds, then a selection block whose size byte
 * SerializePayload computes from the mask length and the extended-addressing flag.
 */
using System;
using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    public class NurCmdInventorySelectStream : NurCmd
    {
        /* InventorySelectStreamInReqCmd */
        public const int CMD = 0x32;

        /// <summary>
        /// Select flag bit that asks for a stream: NurCmdInventorySelect shares code 0x32 and this
        /// layout and runs a single inventory.
        /// </summary>
        public const int STREAM_FLAG = 0x04;

        private readonly int Q; 
        private readonly int session;
        private readonly int rounds;

        private readonly byte selectFlags;
        private readonly byte selectionBlockSize;
        private readonly byte bank;
        private readonly UInt32 address;
        private readonly int maskBitLength;
        private readonly byte[] mask;

        /// <summary>
        /// Sums 11 fixed bytes, 4 or 8 address bytes and the mask rounded up to whole bytes. For a
        /// 12-bit mask without extended addressing this gives 11 + 4 + 1 + 1 = 17.
        /// </summary>
        private static int ComputeBaseParam(bool extendedAddressing, int sbMaskBitLength)
        {
            return 11 + (extendedAddressing ? 8 : 4) + sbMaskBitLength / 8 + (sbMaskBitLength % 8 != 0 ? 1 : 0);
        }

        /// <summary>
        /// Form without extended addressing; invertSelect sets flag 0x01 and nothing else is set.
        /// </summary>
        public NurCmdInventorySelectStream(int rounds, int Q, int session, bool invertSelect, byte sbBank, UInt32 sbAddress, int sbMaskBitLength, byte[] sbMask) : base(CMD, 0, ComputeBaseParam(false, sbMaskBitLength))
        {
            this.rounds = rounds;
            this.Q = Q;
            this.session = session;

            selectionBlockSize = 7;
            selectionBlockSize = (byte)(selectionBlockSize + sbMask.Length);

            selectFlags = 0x00;
            if (invertSelect)
                selectFlags = 0x01;

            bank = sbBank;
            address = sbAddress;
            maskBitLength = sbMaskBitLength;
            mask = sbMask;
        }

        /// <summary>
        /// Extended addressing adds flag 0x02, which makes SerializePayload append four more
        /// address bytes and count them in the block size.
        /// </summary>
        public NurCmdInventorySelectStream(int rounds, int Q, int session, bool invertSelect, bool extendedAddressing, byte sbBank, UInt32 sbAddress, int sbMaskBitLength, byte[] sbMask) : base(CMD, 0, ComputeBaseParam(extendedAddressing, sbMaskBitLength))
        {
            this.rounds = rounds;
            this.Q = Q;
            this.session = session;

            selectionBlockSize = (byte)(extendedAddressing ? 8 : 4);
            selectionBlockSize = (byte)(selectionBlockSize + (sbMaskBitLength / 8));
            if (sbMaskBitLength % 8 != 0)
                selectionBlockSize = (byte)(selectionBlockSize + 1);

            selectFlags = 0x00;
            if (invertSelect)
                selectFlags = 0x01;
            if (extendedAddressing)
                selectFlags = (byte)(selectFlags | 0x02);    // 0x02 = Extended addressing is used in the select command

            bank = sbBank;
            address = sbAddress;
            maskBitLength = sbMaskBitLength;
            mask = sbMask;
        }

        public override int SerializePayload(byte[] data, int offset)
        {
            // The mask length must be 1 to 255 bits, because it is sent later as a single byte.
            if (maskBitLength <= 0 || maskBitLength > 255)
                throw new NurApiInvalidParameterException("InventoryStream - invalid mask bit length");

            if (mask == null)
                throw new NurApiInvalidParameterException("InventoryStream - mask is null");

            // Q must be 0..15, session 0..3 and bank 0..3; each check throws before anything is
            // written to data.
            if (Q < 0 || Q > 15)
                throw new NurApiInvalidParameterException("InventoryStream - invalid Q");

            if (session < 0 || session > 3)
                throw new NurApiInvalidParameterException("InventoryStream - invalid session");

            if (bank > 3)
                throw new NurApiInvalidParameterException("InventoryStream - invalid memory bank");

            int pos = offset;
            pos += NurPacket.PacketByte(data, pos, Q);
            pos += NurPacket.PacketByte(data, pos, session);
            pos += NurPacket.PacketByte(data, pos, rounds);

            /* Compute selection block size. */
            if ((selectFlags & 0x02) == 0x00)
            {
                // The block size counts bank, flags, four address bytes, the length byte and the
                // mask bytes. For a 12-bit mask this is 7 + 1 + 1 = 9. The extended branch adds
                // the four extra address bytes, giving 11 plus the mask bytes.
                pos += NurPacket.PacketByte(data, pos, (7 + (maskBitLength / 8)) + ((maskBitLength % 8) != 0 ? 1 : 0));
            }
            else
            {
                pos += NurPacket.PacketByte(data, pos, (11 + (maskBitLength / 8)) + ((maskBitLength % 8) != 0 ? 1 : 0));
            }

            /* Add select command parameters */
            pos += NurPacket.PacketByte(data, pos, bank);
            // STREAM_FLAG is ORed in here, so every serialized packet carries it whatever the
            // constructor chose.
            pos += NurPacket.PacketByte(data, pos, selectFlags | STREAM_FLAG);
            // Extended addressing sends the address as 8 bytes, low dword first.
            pos += NurPacket.PacketDword(data, pos, address);
            if ((selectFlags & 0x02) != 0x00)
                pos += NurPacket.PacketDword(data, pos, 0);
            pos += NurPacket.PacketByte(data, pos, maskBitLength);

            // The whole mask array is written, whatever maskBitLength says.
            pos += NurPacket.PacketBytes(data, pos, mask);

            return pos - offset;
        }
    }
}
