using System;
using System.Collections.Generic;
using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Reads the reader's tag buffer: the tags its inventories found.
    /// </summary>
    /// <remarks>
    /// The reply is a run of tag records up to its end. Without metadata a record is the EPC
    /// length byte and the EPC. With metadata it is RSSI (signed byte), scaled RSSI (byte),
    /// timestamp (word), frequency in kHz (dword), PC (word), channel (byte), antenna id (byte),
    /// XPC words 1 and 2, IR data length (byte), EPC length (byte), the EPC, then the IR data.
    /// </remarks>
    public class NurCmdGetIdBuffer : NurCmdWithResp<List<NurApi.TagDataEx>>
    {
        public const int CMD = 0x06;        /* NUR_CMD_GETIDBUF */
        public const int CMD_META = 0x07;   /* NUR_CMD_GETMETABUF */

        /// <summary>
        /// Fixed part of a metadata record, before the EPC.
        /// </summary>
        private const int META_HEADER_SIZE = 17;

        private readonly bool mMeta;
        private List<NurApi.TagDataEx> mResp = new List<NurApi.TagDataEx>();

        /// <param name="includeMeta">True to read the records with their metadata.</param>
        public NurCmdGetIdBuffer(bool includeMeta) :
            base(includeMeta ? CMD_META : CMD)
        {
            mMeta = includeMeta;
        }

        public override List<NurApi.TagDataEx> GetResponse()
        {
            return mResp;
        }

        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status != NurApi.SUCCESS)
            {
                return;
            }
            mResp = ParseRecords(data, offset, dataLen, mMeta);
        }

        /// <summary>
        /// Parses the tag records of dataLen bytes at offset; inventory stream notifications carry
        /// the same metadata records.
        /// </summary>
        /// <exception cref="NurApiException">A record runs past the end.</exception>
        internal static List<NurApi.TagDataEx> ParseRecords(byte[] data, int offset, int dataLen, bool meta)
        {
            List<NurApi.TagDataEx> records = new List<NurApi.TagDataEx>();
            int end = offset + dataLen;
            while (offset < end)
            {
                NurApi.TagDataEx t = new NurApi.TagDataEx();
                if (meta)
                {
                    if (offset + META_HEADER_SIZE > end)
                    {
                        throw new NurApiException("Tag record truncated", "ParseRecords", "NurCmdGetIdBuffer.cs", 66);
                    }
                    t.rssi = (sbyte)data[offset++];
                    t.scaledRssi = (sbyte)data[offset++];
                    t.timestamp = (ushort)NurPacket.BytesToWord(data, offset);
                    offset += 2;
                    t.freq = NurPacket.BytesToDword(data, offset);
                    offset += 4;
                    t.pc = (ushort)NurPacket.BytesToWord(data, offset);
                    offset += 2;
                    t.channel = data[offset++];
                    t.antennaId = data[offset++];
                    t.xpc_w1 = (ushort)NurPacket.BytesToWord(data, offset);
                    offset += 2;
                    t.xpc_w2 = (ushort)NurPacket.BytesToWord(data, offset);
                    offset += 2;
                    t.dataLen = data[offset++];
                }
                t.epcLen = data[offset++];
                if (offset + t.epcLen + t.dataLen > end)
                {
                    throw new NurApiException("Tag record truncated", "ParseRecords", "NurCmdGetIdBuffer.cs", 87);
                }
                t.epc = new byte[t.epcLen];
                Array.Copy(data, offset, t.epc, 0, t.epcLen);
                offset += t.epcLen;
                t.irData = new byte[t.dataLen];
                Array.Copy(data, offset, t.irData, 0, t.dataLen);
                offset += t.dataLen;
                records.Add(t);
            }
            return records;
        }
    }
}
