namespace NurApiDotNet.Commands
{
	/// <summary>
	/// AMS command to get firmware information in string format.
	/// Command API is NurApiGetFWInfo().
	/// </summary>
	public class NurCmdGetFwInfo : NurCmdWithResp<string>
	{
		public const int CMD = 0x1E;

        private string mRespTxt = null;
		private bool mReqSecChipInfo = false;

		/// <summary>
		/// Initialize #NurCmdGetFWInfo.
		/// </summary>
		public NurCmdGetFwInfo(bool reqSecChipInfo = false) : 
			base(CMD, 0, reqSecChipInfo ? 1 : 0)
		{
            this.mReqSecChipInfo = reqSecChipInfo;
        }

		/// <summary>
		/// Gets the firmware info string
		/// </summary>
		public override string GetResponse()
		{
			return this.mRespTxt;
		}

		public override int SerializePayload(byte[] data, int offset)
		{
			// Without the security-chip request the payload is empty. With it, a single byte with
			// value 2 is sent, matching the 1-byte size given to the base constructor.
			if (!mReqSecChipInfo)
				return 0;

			int startOffset = offset;

			offset += PacketByte(data, offset, 2);

			return offset - startOffset;
		}

		/// <summary>
		/// Deserializer.
		/// </summary>
		public override void DeserializePayload(byte[] data, int offset, int dataLen)
		{
            // The whole payload is read as the info string.
            this.mRespTxt = NurPacket.BytesToString(data, offset, dataLen);
        }
	}
}
