/*
 * Parses the module's memory layout into a SystemInfo, which the constructor creates and
 * GetResponse returns; the reply is read as thirteen 4-byte values in a fixed order.
 */
namespace NurApiDotNet.Commands
{
	/// <summary>
	/// AMS command to get device memory information.
	/// Command API is NurApiGetSystem().
	/// </summary>
	public class NurCmdGetSystem : NurCmdWithResp<NurApi.SystemInfo>
	{
		public const int CMD = 0x08;

        private NurApi.SystemInfo mSystemInfo = null;

        public override NurApi.SystemInfo GetResponse()
		{
			return this.mSystemInfo;
		}

		/// <summary>
		/// Initialize #AmsCmdGetSystem.
		/// </summary>
		public NurCmdGetSystem() : 
			base(CMD)
		{
			this.mSystemInfo = new NurApi.SystemInfo();
        }

		/// <summary>
		/// Each field takes the next dword, so the parsed payload spans 52 bytes. The last read,
		/// szTagBuffer, is not followed by an offset advance because nothing comes after it.
		/// </summary>
		public override void DeserializePayload(byte[] data, int offset, int dataLen)
		{
			this.mSystemInfo.blAddr = NurPacket.BytesToDword(data, offset);
			offset += 4;
			this.mSystemInfo.appAddr = NurPacket.BytesToDword(data, offset);
			offset += 4;
			this.mSystemInfo.vectorBase = NurPacket.BytesToDword(data, offset);
			offset += 4;
			this.mSystemInfo.appSzWord = NurPacket.BytesToDword(data, offset);
			offset += 4;
			this.mSystemInfo.appCRCWord = NurPacket.BytesToDword(data, offset);
			offset += 4;
			this.mSystemInfo.szFlash = NurPacket.BytesToDword(data, offset);
			offset += 4;
			this.mSystemInfo.szSram = NurPacket.BytesToDword(data, offset);
			offset += 4;
			this.mSystemInfo.stackTop = NurPacket.BytesToDword(data, offset);
			offset += 4;
			this.mSystemInfo.nvSetAddr = NurPacket.BytesToDword(data, offset);
			offset += 4;
			this.mSystemInfo.szNvSettings = NurPacket.BytesToDword(data, offset);
			offset += 4;
			this.mSystemInfo.mainStackUsage = NurPacket.BytesToDword(data, offset);
			offset += 4;
			this.mSystemInfo.szUsedSram = NurPacket.BytesToDword(data, offset);
            offset += 4;
            this.mSystemInfo.szTagBuffer = NurPacket.BytesToDword(data, offset);
        }
	}
}
