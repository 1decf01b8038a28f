/*
 * Parses notification 0x90, an accessory event from the module, into a NurEventAccessory. The
 * first byte is the event type and the second the source. The remaining dataLen - 2 bytes are
 * copied into a new dataBuffer.
 */
using System;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Notify accessory event
    /// </summary>
    public class NurCmdNotifyAccessory : NurCmdWithResp<NurEventAccessory>
    {
        /* Notification commands */
        public const int CMD = 0x90; /* NotifyAccessoryEventNotify */

        public override NurEventAccessory GetResponse()
        {
            return mResp;
        }

        /// <summary>
        /// One instance per command object; each parse overwrites its type, source and buffer.
        /// </summary>
        private NurEventAccessory mResp = new NurEventAccessory();

        public NurCmdNotifyAccessory() : base(CMD) { }

        /// <summary>
        /// Deserialize
        /// </summary>
        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            mResp.type = (NurApi.AccessoryEventType)data[offset];

            if (mResp.type == NurApi.AccessoryEventType.Barcode)
            {
                // Barcode events have the source after the type, and the barcode data after it.
                mResp.source = (NurApi.AccessorySensorSource)data[offset + 1];
                mResp.dataBuffer = new byte[dataLen - 2];
                Array.Copy(data, offset + 2, mResp.dataBuffer, 0, mResp.dataBuffer.Length);
            }
            else
            {
                // Other event types use the same layout: the source byte, then dataLen - 2 data
                // bytes.
                mResp.source = (NurApi.AccessorySensorSource)data[offset + 1];
                mResp.dataBuffer = new byte[dataLen - 2];
                Array.Copy(data, offset + 2, mResp.dataBuffer, 0, dataLen - 2);
            }
        }
    }
}
