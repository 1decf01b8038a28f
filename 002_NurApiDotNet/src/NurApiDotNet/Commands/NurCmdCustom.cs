using System;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Custom (application) command: carries a custom command code and its data to the module's
    /// extension and returns the reply bytes. The WLAN commands of NurApi run through it with
    /// NurApi.NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1.
    /// </summary>
    /// <remarks>
    /// The frame code is NUR_CMD.NUR_EXT, the module's general extension entry. NUR_CMD_ACC_EXT is
    /// kept for the accessory device (barcode, sensors) and does not reach application modules
    /// such as the WLAN one.
    /// </remarks>
    public class NurCmdCustom : NurCmdWithResp<byte[]>
    {
        public const int CMD = 0x56; /* NUR_EXT */

        private byte mCustomCmd;
        private byte[] mData;
        private byte[] mResp = new byte[0];

        /// <summary>
        /// Custom command.
        /// </summary>
        /// <param name="cmd">Custom command code (NurApi.NUR_CUSTOMCMD_CODES).</param>
        /// <param name="data">Data sent after the code, whole.</param>
        public NurCmdCustom(byte cmd, byte[] data) :
            base(CMD, 0, 1 + data.Length)
        {
            mCustomCmd = cmd;
            mData = data;
        }

        /// <summary>
        /// Gets the reply bytes; empty until a reply with payload is parsed.
        /// </summary>
        public override byte[] GetResponse()
        {
            return mResp;
        }

        /// <summary>
        /// Serialize payload: the custom command code, then the data.
        /// </summary>
        /// <param name="data">Byte array to serialize at.</param>
        /// <param name="offset">Position where to write.</param>
        /// <returns>Num bytes written.</returns>
        public override int SerializePayload(byte[] data, int offset)
        {
            int startPos = offset;
            offset += PacketByte(data, offset, mCustomCmd);
            offset += PacketBytes(data, offset, mData);
            return offset - startPos;
        }

        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            mResp = new byte[dataLen];
            Array.Copy(data, offset, mResp, 0, dataLen);
        }
    }
}
