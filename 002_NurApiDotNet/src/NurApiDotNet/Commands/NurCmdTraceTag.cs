using System;
using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Traces the tag that matches a select mask: once, or continuously with
    /// TraceTagFlag.StartContinuous until TraceTagFlag.StopContinuous, the reader then sending
    /// NUR_NOTIFY_TRACETAG notifications (NurApi.TraceTagEvent).
    /// </summary>
    /// <remarks>
    /// The payload is the trace flags (byte), then bank (byte), bit address (dword), mask bit
    /// length (word) and the mask; a mask length of 0 traces the first tag that answers. The reply
    /// and each notification are RSSI (signed byte), scaled RSSI (byte), antenna id (byte), EPC
    /// length (byte) and the EPC; with TraceTagFlag.NoEPC the EPC length is 0. A stop, or a start
    /// while no tag matches, replies with no payload and GetResponse returns null.
    /// </remarks>
    public class NurCmdTraceTag : NurCmdWithResp<NurApi.TraceTagData>
    {
        public const int CMD = 0x38;    /* NUR_CMD_TRACETAG */

        private readonly int mFlags;
        private readonly byte mBank;
        private readonly uint mAddress;
        private readonly int mMaskBitLength;
        private readonly byte[] mMask;
        private NurApi.TraceTagData mResp;

        public NurCmdTraceTag(int flags, byte sBank, uint sAddress, int sMaskBitLength, byte[] sMask) :
            base(CMD, 0, 8 + NurApi.BitLenToByteLen(Math.Max(sMaskBitLength, 0)))
        {
            if (sMaskBitLength < 0 || sMaskBitLength > 0xFFFF ||
                (sMaskBitLength > 0 && (sMask == null || sMask.Length < NurApi.BitLenToByteLen(sMaskBitLength))))
            {
                throw new NurApiInvalidParameterException("Invalid select mask", "NurCmdTraceTag");
            }
            int startStop = (int)TraceTagFlag.StartContinuous | (int)TraceTagFlag.StopContinuous;
            if ((flags & startStop) == startStop || flags < 0 || flags > 0xFF)
            {
                throw new NurApiInvalidParameterException("Invalid trace flags", "NurCmdTraceTag");
            }
            mFlags = flags;
            mBank = sBank;
            mAddress = sAddress;
            mMaskBitLength = sMaskBitLength;
            mMask = sMask;
        }

        public override int GetTimeout()
        {
            if (timeout.HasValue == false)
            {
                return mOwner.CommLongTimeoutMilliSec;
            }
            return timeout.Value;
        }

        public override NurApi.TraceTagData GetResponse()
        {
            return mResp;
        }

        public override int SerializePayload(byte[] data, int offset)
        {
            int pos = offset;
            pos += PacketByte(data, pos, mFlags);
            pos += PacketByte(data, pos, mBank);
            pos += PacketDword(data, pos, mAddress);
            pos += PacketWord(data, pos, mMaskBitLength);
            if (mMaskBitLength > 0)
            {
                pos += PacketBytes(data, pos, mMask, NurApi.BitLenToByteLen(mMaskBitLength));
            }
            return pos - offset;
        }

        /// <summary>
        /// A successful start sets the owner's trace-running flag; a stop, or a start that failed,
        /// clears it.
        /// </summary>
        public override void SetStatus(int flags, int status)
        {
            base.SetStatus(flags, status);
            if ((mFlags & (int)TraceTagFlag.StartContinuous) != 0)
            {
                mOwner.mTraceStreamRunning = (status == NurApi.SUCCESS);
            }
            else if ((mFlags & (int)TraceTagFlag.StopContinuous) != 0)
            {
                mOwner.mTraceStreamRunning = false;
            }
        }

        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status != NurApi.SUCCESS || dataLen == 0)
            {
                return;
            }
            mResp = ParseTraceData(data, offset, dataLen);
        }

        /// <summary>
        /// Parses a trace record: the reply of this command and the payload of a trace
        /// notification.
        /// </summary>
        /// <exception cref="NurApiException">The record is shorter than its EPC length says.</exception>
        internal static NurApi.TraceTagData ParseTraceData(byte[] data, int offset, int dataLen)
        {
            if (dataLen < 4 || dataLen < 4 + data[offset + 3])
            {
                throw new NurApiException("Trace record truncated", "ParseTraceData", "NurCmdTraceTag.cs", 112);
            }
            NurApi.TraceTagData trace = new NurApi.TraceTagData();
            trace.rssi = (sbyte)data[offset++];
            trace.scaledRssi = data[offset++];
            trace.antennaID = data[offset++];
            trace.epcLen = data[offset++];
            trace.epc = new byte[trace.epcLen];
            Array.Copy(data, offset, trace.epc, 0, trace.epcLen);
            trace.epcStr = NurApi.BinToHexString(trace.epc, "");
            return trace;
        }
    }
}
