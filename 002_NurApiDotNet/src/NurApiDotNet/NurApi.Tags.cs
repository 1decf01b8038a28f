using System;
using System.Collections;
using System.Collections.Generic;
using NurApiDotNet.Commands;
using NurApiDotNet.Exceptions;

namespace NurApiDotNet
{
    public partial class NurApi
    {
        private readonly TagStorage mTagStorage = new TagStorage();

        /// <summary>
        /// Raised with each trace record while trace tag continuous runs
        /// (TraceTagFlag.StartContinuous until TraceTagFlag.StopContinuous).
        /// </summary>
        public event EventHandler<TraceTagData> TraceTagEvent;

        /// <summary>
        /// Raised with each notification of an inventory stream (NurCmdInventoryStream,
        /// NurCmdInventorySelectStream, NurCmdInventoryEx stream) after its tags were stored in the
        /// api's TagStorage.
        /// </summary>
        public event EventHandler<InventoryStreamData> InventoryStreamEvent;

        /// <summary>
        /// Raised with each accessory event (such as a barcode read) the reader notifies.
        /// </summary>
        public event EventHandler<NurEventAccessory> AccessoryEvent;

        /// <summary>
        /// Returns the tag storage of this api: FetchTags and the inventory streams store their
        /// tags in it, ClearTagsEx empties it.
        /// </summary>
        /// <returns>The api's tag storage.</returns>
        public TagStorage GetTagStorage()
        {
            return mTagStorage;
        }

        /// <summary>
        /// Fetches the reader's tag buffer into the api's tag storage. Known EPCs are updated,
        /// new ones added; the reader's buffer is kept (see ClearTagsEx).
        /// </summary>
        /// <param name="includeMeta">True to fetch the tags with their metadata (RSSI, antenna,
        /// frequency, channel, timestamp, PC); false to fetch the EPCs only.</param>
        /// <returns>The api's tag storage.</returns>
        /// <exception cref="NurApiException">Not connected or the reader refused.</exception>
        public TagStorage FetchTags(bool includeMeta)
        {
            var cmd = new NurCmdGetIdBuffer(includeMeta);
            List<TagDataEx> records = cmd.Execute(this);
            int added = mTagStorage.ParseIdBuffer(this, records);
            VLog(() => String.Format("FetchTags: {0} records, {1} new", records.Count, added));
            return mTagStorage;
        }

        /// <summary>
        /// Clears the reader's tag buffer and the api's tag storage.
        /// </summary>
        /// <exception cref="NurApiException">Not connected or the reader refused.</exception>
        public void ClearTagsEx()
        {
            new NurCmdClearIdBuffer().Execute(this);
            mTagStorage.Clear();
        }

        /// <summary>
        /// Runs an inventory on the tags whose EPC equals epc (or, with invertSelect, on the
        /// others). The tags found go into the reader's tag buffer; fetch them with FetchTags.
        /// </summary>
        /// <param name="rounds">Inventory rounds.</param>
        /// <param name="Q">Gen2 Q (0-15).</param>
        /// <param name="session">Gen2 session (0-3).</param>
        /// <param name="invertSelect">True to inventory the tags that do not match.</param>
        /// <param name="epc">EPC to select, at most 31 bytes.</param>
        /// <returns>Inventory results.</returns>
        /// <exception cref="NurApiInvalidParameterException">No EPC or one too long for the select mask.</exception>
        public InventoryResponse InventorySelectByEPC(int rounds, int Q, int session, bool invertSelect, byte[] epc)
        {
            // The mask bit length goes out as one byte.
            if (epc == null || epc.Length == 0 || epc.Length * 8 > 255)
            {
                throw new NurApiInvalidParameterException("Invalid EPC", "InventorySelectByEPC", "NurApi.Tags.cs", 84);
            }
            var cmd = new NurCmdInventorySelect(rounds, Q, session, invertSelect, 1, NUR_DC_RXLF80k, epc.Length * 8, epc);
            return cmd.Execute(this);
        }

        /// <summary>
        /// Gives the physical antenna name of an antenna id from the reader's antenna map.
        /// </summary>
        /// <param name="antennaId">Antenna id, as in Tag.antennaId.</param>
        /// <returns>Physical antenna name.</returns>
        /// <exception cref="NurApiException">Not connected, or the id is not in the map.</exception>
        public string NurAntennaIdToPhysicalAntenna(byte antennaId)
        {
            Dictionary<int, string> map = new NurCmdAntennaMap().Execute(this);
            string name;
            if (!map.TryGetValue(antennaId, out name))
            {
                throw new NurApiException("Antenna id " + antennaId + " not in the antenna map",
                    "NurAntennaIdToPhysicalAntenna", "NurApi.Tags.cs", 102);
            }
            return name;
        }

        /// <summary>
        /// Inventory stream notification: stopped byte, rounds done, collisions (word), Q, then
        /// the tag records in the metadata layout of NurCmdGetIdBuffer.
        /// </summary>
        private void OnInventoryNotification(int code, byte[] data, int offset, int dataLen)
        {
            if (dataLen < 5)
            {
                ELog(() => String.Format("Inventory notification 0x{0:X2} too short: {1} bytes", code, dataLen));
                return;
            }
            InventoryStreamData ev = new InventoryStreamData();
            ev.stopped = data[offset] != 0;
            ev.roundsDone = data[offset + 1];
            ev.collisions = NurPacket.BytesToWord(data, offset + 2);
            ev.Q = data[offset + 4];
            List<TagDataEx> records = NurCmdGetIdBuffer.ParseRecords(data, offset + 5, dataLen - 5, true);
            mTagStorage.ParseIdBuffer(this, records);
            ev.numTagsFound = records.Count;
            ev.numTagsMem = mTagStorage.Count;
            if (ev.stopped)
            {
                // The reader ended the stream by itself; it runs again only when restarted.
                mInventoryStreamRunning = false;
            }
            var handler = InventoryStreamEvent;
            if (handler != null)
                handler(this, ev);
        }

        private void OnTraceTagNotification(byte[] data, int offset, int dataLen)
        {
            TraceTagData trace = NurCmdTraceTag.ParseTraceData(data, offset, dataLen);
            var handler = TraceTagEvent;
            if (handler != null)
                handler(this, trace);
        }

        private void OnAccessoryNotification(byte[] data, int offset, int dataLen)
        {
            var cmd = new NurCmdNotifyAccessory();
            cmd.DeserializePayload(data, offset, dataLen);
            var handler = AccessoryEvent;
            if (handler != null)
                handler(this, cmd.GetResponse());
        }

        /// <summary>
        /// Tag read by ScanSingle.
        /// </summary>
        public class TriggerReadData
        {
            /// <summary>
            /// Tag EPC.
            /// </summary>
            public byte[] EPC;

            /// <summary>
            /// Tag RSSI in dBm.
            /// </summary>
            public int RSSI;

            /// <summary>
            /// Tag RSSI scaled to 0-100 %.
            /// </summary>
            public int ScaledRSSI;
        }

        /// <summary>
        /// One notification of an inventory stream. numTagsFound counts the tags of this
        /// notification, numTagsMem the tags now in the api's TagStorage.
        /// </summary>
        public class InventoryStreamData : InventoryResponse
        {
            /// <summary>
            /// True when the reader ended the stream with this notification.
            /// </summary>
            public bool stopped;
        }

        public partial class TagStorage : IEnumerable<Tag>
        {
            private readonly List<Tag> mTagList = new List<Tag>();

            /// <summary>
            /// Tags by EPC content: any array with the same bytes finds the tag.
            /// </summary>
            private readonly Dictionary<byte[], TagContainer> mTagDict =
                new Dictionary<byte[], TagContainer>(new EpcComparer());

            /// <summary>
            /// A stored tag and its index in mTagList.
            /// </summary>
            private class TagContainer
            {
                public Tag tag;
                public int index;
            }

            /// <summary>
            /// Compares EPC arrays by content.
            /// </summary>
            private sealed class EpcComparer : IEqualityComparer<byte[]>
            {
                public bool Equals(byte[] x, byte[] y)
                {
                    return MemCompare(x, y);
                }

                public int GetHashCode(byte[] epc)
                {
                    unchecked
                    {
                        int h = 17;
                        foreach (byte b in epc)
                            h = h * 31 + b;
                        return h;
                    }
                }
            }

            /// <summary>
            /// Passes each tag record fetched from the reader through DefaultParseIdBufferCB.
            /// </summary>
            /// <returns>Number of tags added.</returns>
            internal int ParseIdBuffer(NurApi api, List<TagDataEx> records)
            {
                int added = 0;
                lock (this)
                {
                    foreach (TagDataEx tagData in records)
                        added += DefaultParseIdBufferCB(api, this, tagData);
                }
                return added;
            }

            /// <summary>
            /// Enumerates a snapshot of the tags, so tags added meanwhile (by a stream) do not
            /// break the enumeration.
            /// </summary>
            public IEnumerator<Tag> GetEnumerator()
            {
                lock (this)
                {
                    return new List<Tag>(mTagList).GetEnumerator();
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
