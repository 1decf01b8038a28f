using System;

namespace NurApiDotNet.Commands
{
	/// <summary>
	/// AMS command to get GPIO status.
	/// Command API is NurApiGetGPIO().
	/// </summary>
	public class NurCmdGetGPIO : NurCmdWithResp<NurApi.GpioStatus>
	{
		public const int CMD = 0x10;

		int mSetupFlags = 0;
		int mRespFlags = 0;
        NurApi.GpioStatus mResp = null;

		public override NurApi.GpioStatus GetResponse()
		{
			return this.mResp; 
		}

		/// <summary>
		/// Initialize #NurCmdGetGPIO.
		/// </summary>
		/// <param name="flags">Index of the GPIO to get.</param>
		public NurCmdGetGPIO(int flags) : 
			base(CMD, 0, 1)
		{
            mResp = new NurApi.GpioStatus();
			// The argument is a GPIO index turned into a one-hot bit mask. Example: index 3 sends
			// 0x08.
			this.mSetupFlags = (1 << flags);
        }

		public override int SerializePayload(byte[] data, int offset)
		{
			return PacketByte(data, offset, this.mSetupFlags);
		}

		public override void DeserializePayload(byte[] data, int offset, int dataLen)
		{
			// Get response flags
			this.mRespFlags = NurPacket.BytesToByte(data, offset++);

			// Second byte available?
			if (this.mRespFlags > 0)
			{
				// Read index
				offset++;

				mResp.enabled = NurPacket.BytesToByte(data, offset++) != 0;
				mResp.type = NurPacket.BytesToByte(data, offset++);
				mResp.state = NurPacket.BytesToByte(data, offset++) != 0;
			}
		}
	}
}
