/*
 * Parses the module's Ethernet configuration reply into one EthConfig, which the constructor
 * creates and GetResponse returns.
 */
using System;

namespace NurApiDotNet.Commands
{
	public class NurCmdGetEthConfig : NurCmdWithResp<NurApi.EthConfig>
	{
		public const int CMD = 0x15;

		private NurApi.EthConfig mEthConfig;

		public NurCmdGetEthConfig() : 
			base(CMD)
		{
			this.mEthConfig = new NurApi.EthConfig();
		}

		public override NurApi.EthConfig GetResponse()
		{
			return this.mEthConfig;
		}

		/// <summary>
		/// Layout: a length byte and that many title bytes, then 48 fixed bytes. In order: version
		/// (4), IP, mask and gateway (4 each), address type (1), static IP (4), MAC (6), server
		/// port (4), host mode (1), host IP (4), host port (4) and 8 reserved bytes. Example: a
		/// 5-byte title puts the version at offset + 6.
		/// </summary>
		public override void DeserializePayload(byte[] data, int offset, int dataLen)
		{
			int titleLen = NurPacket.BytesToByte(data, offset++);

			// A zero length reads no title, leaving the field as the EthConfig constructor set it.
			if (titleLen != 0)
			{
				// Convert into a ASCII string
				this.mEthConfig.title = NurPacket.BytesToString(data, offset, titleLen);
				offset += titleLen;
			}

			this.mEthConfig.version = NurPacket.BytesToInt32(data, offset);
			offset += 4;

			this.mEthConfig.ip = new byte[4];
			this.mEthConfig.ip[0] = data[offset++];
			this.mEthConfig.ip[1] = data[offset++];
			this.mEthConfig.ip[2] = data[offset++];
			this.mEthConfig.ip[3] = data[offset++];

			this.mEthConfig.mask = new byte[4];
			this.mEthConfig.mask[0] = data[offset++];
			this.mEthConfig.mask[1] = data[offset++];
			this.mEthConfig.mask[2] = data[offset++];
			this.mEthConfig.mask[3] = data[offset++];

			this.mEthConfig.gw = new byte[4];
			this.mEthConfig.gw[0] = data[offset++];
			this.mEthConfig.gw[1] = data[offset++];
			this.mEthConfig.gw[2] = data[offset++];
			this.mEthConfig.gw[3] = data[offset++];

			this.mEthConfig.addrType = NurPacket.BytesToByte(data, offset++);

			this.mEthConfig.staticip = new byte[4];
			this.mEthConfig.staticip[0] = data[offset++];
			this.mEthConfig.staticip[1] = data[offset++];
			this.mEthConfig.staticip[2] = data[offset++];
			this.mEthConfig.staticip[3] = data[offset++];

			this.mEthConfig.mac = new byte[6];
			this.mEthConfig.mac[0] = data[offset++];
			this.mEthConfig.mac[1] = data[offset++];
			this.mEthConfig.mac[2] = data[offset++];
			this.mEthConfig.mac[3] = data[offset++];
			this.mEthConfig.mac[4] = data[offset++];
			this.mEthConfig.mac[5] = data[offset++];

            this.mEthConfig.serverPort = NurPacket.BytesToInt32(data, offset);
            offset += 4;

			this.mEthConfig.hostmode = NurPacket.BytesToByte(data, offset++);

			this.mEthConfig.hostip = new byte[4];
			this.mEthConfig.hostip[0] = data[offset++];
			this.mEthConfig.hostip[1] = data[offset++];
			this.mEthConfig.hostip[2] = data[offset++];
			this.mEthConfig.hostip[3] = data[offset++];

			this.mEthConfig.hostPort = NurPacket.BytesToInt32(data, offset);
            offset += 4;

            // The 8 reserved bytes are copied into a new reserved array.
            this.mEthConfig.reserved = new byte[8];
            Array.Copy(data, offset, this.mEthConfig.reserved, 0, 8);
        }
	}
}
