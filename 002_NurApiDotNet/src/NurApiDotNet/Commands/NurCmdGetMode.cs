namespace NurApiDotNet.Commands
{
	/// <summary>
	/// AMS command to get device operating mode.
	/// Command API is NurApiGetMode().
	/// </summary>
	public class NurCmdGetMode : NurCmdWithResp<string>
	{
		public const int CMD = 0x04;

        /// <summary>
        /// Stays "?" until a response is parsed.
        /// </summary>
        private string mMode = "?";

		public NurCmdGetMode() : 
			base(CMD)
		{
        }

		/// <summary>
		/// Gets the firmware mode string.
		/// </summary>
		public override string GetResponse()
		{
			return this.mMode;
		}

		public override void DeserializePayload(byte[] data, int offset, int dataLen)
		{
            this.mMode = NurPacket.BytesToString(data, offset, dataLen);
        }
	}
}
