/*
 * Builds command 0x41, which either reads the module's inventory-read configuration or writes it,
 * and parses the configuration the module sends back. The constructor picks one of three payloads:
 * none for a read, one active byte for an on/off switch, or eight bytes for a full configuration.
 * DeserializePayload reads the same eight-byte layout back into a new object.
 */
using System;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Set or get Inventory Read config.
    /// </summary> 
    public class NurCmdInvReadConfig : NurCmdWithResp<NurApi.IrInformation>
    {
        public const int CMD = 0x41;  /* InvReadConfig */
        private bool mGetConfig;
        private bool mControlOnly;
        private NurApi.IrInformation mConfig;
        private NurApi.IrInformation mResp;

        /// <summary>
        /// Full write form. The eight payload bytes are active, type, bank, four address bytes and
        /// length.
        /// </summary>
        public NurCmdInvReadConfig(NurApi.IrInformation irInfo) : base(CMD, 0, 8)
        {
            mConfig = irInfo;
        }

        /// <summary>
        /// Switch-only form: only the active flag is sent, and the other fields keep their
        /// defaults.
        /// </summary>
        public NurCmdInvReadConfig(bool active) : base(CMD, 0, 1)
        {
            mConfig = new NurApi.IrInformation();
            mConfig.active = active;
            mControlOnly = true;
        }

        public NurCmdInvReadConfig() : base(CMD)
        {
            mGetConfig = true;
        }

        /// <summary>
        /// Null until a reply with success status has been parsed.
        /// </summary>
        public override NurApi.IrInformation GetResponse()
        {
            return mResp;
        }

        public override int SerializePayload(byte[] data, int offset)
        {
            if (mGetConfig)
                return 0;

            int startPos = offset;
            offset += NurPacket.PacketByte(data, offset, (mConfig.active == true) ? 0x01 : 0x00);

            // The switch-only form stops after the single active byte.
            if (mControlOnly)
                return offset - startPos;

            offset += NurPacket.PacketByte(data, offset, (byte)mConfig.type);
            offset += NurPacket.PacketByte(data, offset, (byte)mConfig.bank);
            offset += NurPacket.PacketDword(data, offset, mConfig.wAddress);
            offset += NurPacket.PacketByte(data, offset, (byte)mConfig.wLength);

            return offset - startPos;
        }

        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status != NurApi.SUCCESS)
                return;

            mResp = new NurApi.IrInformation();
            // Any byte other than 0x01 reads as inactive.
            mResp.active = (NurPacket.BytesToByte(data, offset++) == 0x01);
            mResp.type = NurPacket.BytesToByte(data, offset++);
            mResp.bank = NurPacket.BytesToByte(data, offset++);
            mResp.wAddress = (UInt32)NurPacket.BytesToDword(data, offset);
            offset += 4;
            mResp.wLength = NurPacket.BytesToByte(data, offset);
        }
    }
}
