using System;

namespace NurApiDotNet.Commands
{
	/// <summary>
	/// AMS command to get GPIO configuration.
	/// Command API is NurApiGetGPIOConfig().
	/// </summary>
	public class NurCmdGPIOConfig : NurCmdWithResp<NurApi.GpioEntry[]>
	{
		public const int CMD = 0x0F;

        private NurApi.GpioEntry[] mGPIOConfig = null;
        private bool mGetGPIOConfig = false;

		public override NurApi.GpioEntry[] GetResponse()
		{
			return this.mGPIOConfig;
		}

		/// <summary>
		/// Example: 8 GPIOs give 1 + 8 × 4 = 33 bytes. Entries that are not available are counted
		/// here but not written by SerializePayload.
		/// </summary>
		static int CalculatePayloadSize(int configLength)
		{
			// One byte for flags + Four bytes for each configurable GPIO 
			return 1 + (configLength * 4);
		}

		/// <summary>
		/// Set GPIO configuration.
		/// </summary>
		/// <param name="config">Configuration array.</param>
		public NurCmdGPIOConfig(NurApi.GpioEntry[] config) : 
			base(CMD, 0, CalculatePayloadSize(config.Length))
		{
            this.mGPIOConfig = new NurApi.GpioEntry[config.Length];
            for (int i = 0; i < config.Length; i++)
            {
                // The array is copied, but the GpioEntry objects themselves are shared with the
                // caller.
                this.mGPIOConfig[i] = config[i];
            }
        }

        /// <summary>
        /// Set GPIO configuration.
        /// </summary>
        /// <param name="config">Configuration entry.</param>
        public NurCmdGPIOConfig(NurApi.GpioEntry config) :
            base(CMD, 0, CalculatePayloadSize(1))
        {
            this.mGPIOConfig = new NurApi.GpioEntry[1];
            this.mGPIOConfig[0] = config;
        }

        /// <summary>
        /// Initialize #AmsCmdGPIOConfig for reading configuration
        /// </summary>
        public NurCmdGPIOConfig() : 
			base(CMD)
		{
            // One command get configuration of all 8 GPIOs
            this.mGPIOConfig = new NurApi.GpioEntry[8];
            for (int i = 0; i < 8; i++)
            {
                this.mGPIOConfig[i] = new NurApi.GpioEntry();
            }

            this.mGetGPIOConfig = true;
        }

		public override int SerializePayload(byte[] data, int offset)
		{
			// A read request sends no payload.
			if (this.mGetGPIOConfig)
				return 0;

			int startOffset = offset;
			// This byte indicates which GPIO are available (bit7 = GPIO7, bit0 = GPIO0)
			int flag = 0x01;
			int flags = 0;

			// Get availability flags for each configurable GPIO
			for (int i = 0; i < this.mGPIOConfig.Length; i++)
			{
				if (this.mGPIOConfig[i].available)
				{
					flags |= flag;
				}   
				// Array position i maps to bit i, so at most 8 entries fit in the flag byte.
				flag <<= 1;
			}

			offset += PacketByte(data, offset, (int)flags);

			for (int i = 0; i < this.mGPIOConfig.Length; i++)
			{
				if (this.mGPIOConfig[i].available)
				{
					offset += PacketByte(data, offset, this.mGPIOConfig[i].enabled ? 1 : 0);
					offset += PacketByte(data, offset, this.mGPIOConfig[i].type);
					offset += PacketByte(data, offset, this.mGPIOConfig[i].edge);
					offset += PacketByte(data, offset, this.mGPIOConfig[i].action);
				}
			}

			return offset - startOffset;
		}

		public override void DeserializePayload(byte[] data, int offset, int dataLen)
		{
			int newGpios = 0;
			int flag = 0x01;
			int flags = NurPacket.BytesToByte(data, offset++);

			// The entries are compacted: only GPIOs whose bit is set fill slots from index 0, and
			// the array is then shrunk to that count. The array index therefore no longer equals
			// the GPIO number.
			for (int i = 0; i < this.mGPIOConfig.Length; i++)
			{
				if ((flag & flags) != 0)
				{
					this.mGPIOConfig[newGpios].available = true;
					this.mGPIOConfig[newGpios].enabled = NurPacket.BytesToByte(data, offset++) != 0;
					this.mGPIOConfig[newGpios].type = NurPacket.BytesToByte(data, offset++);
					this.mGPIOConfig[newGpios].edge = NurPacket.BytesToByte(data, offset++);
					this.mGPIOConfig[newGpios].action = NurPacket.BytesToByte(data, offset++);
					newGpios++;
				}
				flag <<= 1;
			}
			Array.Resize(ref mGPIOConfig, newGpios);
        }
	}
}
