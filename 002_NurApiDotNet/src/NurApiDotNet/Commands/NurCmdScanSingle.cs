using System;
using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Scans for a single tag for at most the given time.
    /// </summary>
    /// <remarks>
    /// The payload is the scan time in milliseconds (word). The reply is RSSI (signed byte), scaled
    /// RSSI (byte), EPC length (byte) and the EPC.
    /// </remarks>
    public class NurCmdScanSingle : NurCmdWithResp<NurApi.TriggerReadData>
    {
        public const int CMD = 0x30;    /* NUR_CMD_SCANSINGLE */

        private readonly int mScanTimeout;
        private NurApi.TriggerReadData mResp;

        /// <param name="timeout">Scan time in milliseconds, 0-65535.</param>
        public NurCmdScanSingle(int timeout) :
            base(CMD, 0, 2)
        {
            if (timeout < 0 || timeout > 0xFFFF)
            {
                throw new NurApiInvalidParameterException("Invalid scan timeout", "NurCmdScanSingle");
            }
            mScanTimeout = timeout;
        }

        /// <summary>
        /// The reply comes after the scan, so the wait is the scan time plus the long timeout.
        /// </summary>
        public override int GetTimeout()
        {
            if (timeout.HasValue == false)
            {
                return mScanTimeout + mOwner.CommLongTimeoutMilliSec;
            }
            return timeout.Value;
        }

        public override NurApi.TriggerReadData GetResponse()
        {
            return mResp;
        }

        public override int SerializePayload(byte[] data, int offset)
        {
            return PacketWord(data, offset, mScanTimeout);
        }

        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status != NurApi.SUCCESS)
            {
                return;
            }
            NurApi.TriggerReadData resp = new NurApi.TriggerReadData();
            resp.RSSI = (sbyte)data[offset++];
            resp.ScaledRSSI = data[offset++];
            int epcLen = data[offset++];
            resp.EPC = new byte[epcLen];
            Array.Copy(data, offset, resp.EPC, 0, epcLen);
            mResp = resp;
        }
    }
}
