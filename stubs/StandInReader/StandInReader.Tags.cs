// Stand-in reader (not part of the product): inventories, the tag buffer, inventory and trace
// streams, scan single, the antenna map and accessory events, all run on the simulated tags.
using System;
using System.Collections.Generic;
using System.Text;
using NurApiDotNet;
using NurApiDotNet.Commands;

namespace StandIn
{
    public partial class StandInReader
    {
        /// <summary>
        /// Period of the stream notifications in milliseconds.
        /// </summary>
        public const int STREAM_PERIOD_MS = 50;

        private const int NOTIFY_INVENTORY = (int)CMD_NOTIFY.NUR_NOTIFY_INVENTORY;
        private const int NOTIFY_INVENTORYEX = (int)CMD_NOTIFY.NUR_NOTIFY_INVENTORYEX;
        private const int NOTIFY_TRACETAG = (int)CMD_NOTIFY.NUR_NOTIFY_TRACETAG;
        private const int NOTIFY_ACCESSORY = (int)CMD_NOTIFY.NUR_NOTIFY_BLE_ACCESSORY;

        // InventoryEx flag byte: bit 0 streams, bit 1 reruns the last parameters.
        private const int INVEX_STREAM = 0x01;
        private const int INVEX_RERUN = 0x02;

        // Hop table: channel n is at BASE_FREQ_KHZ + n * CHANNEL_SPACING_KHZ.
        private const uint BASE_FREQ_KHZ = 865700;
        private const uint CHANNEL_SPACING_KHZ = 600;
        private const int CHANNELS = 4;

        // Gen2 select actions 0-7: effect on matching and on non-matching tags
        // (0 nothing, 1 assert, 2 deassert, 3 negate).
        private static readonly int[] MatchEffect = { 1, 1, 0, 3, 2, 2, 0, 0 };
        private static readonly int[] NonMatchEffect = { 2, 0, 2, 0, 1, 0, 1, 3 };

        /// <summary>
        /// The reader's antenna map: physical antenna name by antenna id.
        /// </summary>
        public Dictionary<int, string> AntennaMap = new Dictionary<int, string>
        {
            { 0, "Internal" },
            { 1, "Auxiliary" },
        };

        /// <summary>
        /// Notifications an inventory stream sends before the reader ends it by itself (its
        /// stream timeout; the last one says "stopped"); 0 runs it until stopped.
        /// </summary>
        public int StreamNotificationLimit = 200;

        private readonly object mTagLock = new object();
        private readonly List<SeenTag> mTagBuffer = new List<SeenTag>();
        private int mHop;
        private InventoryRun mStream;
        private InventoryRun mLastExRun;
        private Round mLastStreamRound;
        private TraceRun mTrace;

        /// <summary>
        /// A tag as an inventory saw it, with its metadata.
        /// </summary>
        private class SeenTag
        {
            public byte[] Epc;
            public int Pc;
            public sbyte Rssi;
            public int Scaled;
            public byte Antenna;
            public int Channel;
            public DateTime Seen = DateTime.UtcNow;

            public SeenTag(SimTag t, int channel)
            {
                Epc = t.Epc;
                Pc = t.Pc;
                Rssi = t.Rssi;
                Scaled = t.ScaledRssi;
                Antenna = t.AntennaId;
                Channel = channel;
            }
        }

        /// <summary>
        /// Result of one inventory (a set of rounds).
        /// </summary>
        private class Round
        {
            public List<SimTag> Found = new List<SimTag>();
            public int Rounds;
            public int Collisions;
            public int Q;
            public int Channel;
        }

        /// <summary>
        /// Parameters of an inventory that a stream repeats.
        /// </summary>
        private class InventoryRun
        {
            public int Q;
            public int Rounds;
            public Func<SimTag, bool> Pick;
            public int Code;
            public int Sent;

            public InventoryRun Fresh()
            {
                return new InventoryRun { Q = Q, Rounds = Rounds, Pick = Pick, Code = Code };
            }
        }

        private class TraceRun
        {
            public int Bank;
            public uint Address;
            public int BitLen;
            public byte[] Mask;
            public bool NoEpc;
        }

        private class ExFilter
        {
            public int Target;
            public int Action;
            public int Bank;
            public uint Address;
            public int BitLen;
            public byte[] Mask;
        }

        /// <summary>
        /// Device event: the accessory's trigger reads a barcode, which the reader notifies
        /// (the event type, the event source, then the barcode text).
        /// </summary>
        public void ScanBarcode(string barcode)
        {
            byte[] payload = new Packet().Byte((int)NurApi.AccessoryEventType.Barcode)
                .Byte((int)NurApi.AccessorySensorSource.Trigger).Bytes(Encoding.ASCII.GetBytes(barcode)).ToArray();
            if (mStatus == NurTransportStatus.Connected)
                Send(NOTIFY_ACCESSORY, 0, payload, false);
        }

        private void RegisterTags()
        {
            mHandlers[NurCmdInventory.CMD] = Inventory;
            mHandlers[NurCmdInventorySelect.CMD] = InventorySelect;
            mHandlers[NurCmdInventoryEx.CMD] = InventoryEx;
            mHandlers[NurCmdInventoryStream.CMD] = InventoryStream;
            mHandlers[NurCmdGetIdBuffer.CMD] = r => TagBuffer(false);
            mHandlers[NurCmdGetIdBuffer.CMD_META] = r => TagBuffer(true);
            mHandlers[NurCmdClearIdBuffer.CMD] = r =>
            {
                lock (mTagLock)
                    mTagBuffer.Clear();
                return Answer.Ok(new byte[0]);
            };
            mHandlers[NurCmdAntennaMap.CMD] = r =>
            {
                Packet p = new Packet().Byte(AntennaMap.Count);
                foreach (KeyValuePair<int, string> a in AntennaMap)
                {
                    byte[] name = Encoding.ASCII.GetBytes(a.Value);
                    p.Byte(a.Key).Byte(name.Length).Bytes(name);
                }
                return Answer.Ok(p);
            };
            mHandlers[NurCmdScanSingle.CMD] = ScanSingle;
            mHandlers[NurCmdTraceTag.CMD] = TraceTag;
        }

        /// <summary>
        /// Q, session, rounds; without them the module setup's inventory Q, session and rounds.
        /// </summary>
        private Answer Inventory(Request r)
        {
            int q = mSetup[5][0], session = mSetup[6][0], rounds = mSetup[7][0];
            if (r.Remaining > 0)
            {
                q = r.Byte();
                session = r.Byte();
                rounds = r.Byte();
            }
            if (q > 15 || session > 3)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            lock (mTagLock)
                return Answer.Ok(Result(Store(RunRound(q, rounds, t => true))));
        }

        /// <summary>
        /// Q, session, rounds, selection block size, bank, select flags (0x01 invert, 0x02
        /// extended addressing, STREAM_FLAG stream), bit address (dword, or two dwords low first
        /// with extended addressing), mask bit length (byte), mask. The single form and the stream
        /// share this layout and code.
        /// </summary>
        private Answer InventorySelect(Request r)
        {
            int q = r.Byte(), session = r.Byte(), rounds = r.Byte();
            int blockSize = r.Byte();
            int bank = r.Byte();
            int flags = r.Byte();
            uint address = r.Dword();
            int addressLen = (flags & 0x02) != 0 ? 8 : 4;
            if (addressLen == 8)
                r.Dword(); // upper dword: the simulated banks are far smaller
            int bitLen = r.Byte();
            byte[] mask = r.Bytes(NurApi.BitLenToByteLen(bitLen));
            if (q > 15 || session > 3 || bank > 3 || blockSize < 3 + addressLen + mask.Length)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            bool invert = (flags & 0x01) != 0;
            Func<SimTag, bool> pick = t => t.Matches(bank, address, bitLen, mask) != invert;
            if ((flags & NurCmdInventorySelectStream.STREAM_FLAG) != 0)
            {
                StartInventoryStream(new InventoryRun { Q = q, Rounds = rounds, Pick = pick, Code = NOTIFY_INVENTORY });
                return Answer.Ok(new byte[0]);
            }
            lock (mTagLock)
                return Answer.Ok(Result(Store(RunRound(q, rounds, pick))));
        }

        /// <summary>
        /// Empty: stop. One flag byte with INVEX_RERUN: the last parameters again. Else flags, Q,
        /// session, rounds, transit time (word), inventory target, select state, filter count and
        /// the filters (truncate, target, action, bank, bit address dword, mask bit length byte,
        /// mask). Every form replies with the inventory results.
        /// </summary>
        private Answer InventoryEx(Request r)
        {
            if (r.Remaining == 0)
            {
                lock (mTagLock)
                {
                    Round last = mLastStreamRound ?? new Round();
                    StopInventoryStream();
                    return Answer.Ok(Result(last));
                }
            }
            int flags = r.Byte();
            InventoryRun run;
            if (r.Remaining == 0)
            {
                if ((flags & INVEX_RERUN) == 0 || mLastExRun == null)
                    return Answer.Error(STATUS_INVALID_PARAMETER);
                run = mLastExRun.Fresh();
            }
            else
            {
                int q = r.Byte(), session = r.Byte(), rounds = r.Byte();
                r.Word(); // transit time: the simulated tags do not move
                int target = r.Byte(), selState = r.Byte(), count = r.Byte();
                if (q > 15 || session > 3 || target > 2 || selState > 3 || count > 8)
                    return Answer.Error(STATUS_INVALID_PARAMETER);
                List<ExFilter> filters = new List<ExFilter>();
                for (int i = 0; i < count; i++)
                {
                    r.Byte(); // truncate: the reply carries whole EPCs
                    ExFilter f = new ExFilter { Target = r.Byte(), Action = r.Byte(), Bank = r.Byte(), Address = r.Dword() };
                    f.BitLen = r.Byte();
                    f.Mask = r.Bytes(NurApi.BitLenToByteLen(f.BitLen));
                    if (f.Target > 4 || f.Action > 7 || f.Bank > 3)
                        return Answer.Error(STATUS_INVALID_PARAMETER);
                    filters.Add(f);
                }
                run = new InventoryRun
                {
                    Q = q,
                    Rounds = rounds,
                    Pick = t => Gen2Pick(t, filters, session, target, selState),
                    Code = NOTIFY_INVENTORYEX,
                };
                mLastExRun = run;
            }
            if ((flags & INVEX_STREAM) != 0)
            {
                StartInventoryStream(run);
                lock (mTagLock)
                    return Answer.Ok(Result(new Round { Q = run.Q }));
            }
            lock (mTagLock)
                return Answer.Ok(Result(Store(RunRound(run.Q, run.Rounds, run.Pick))));
        }

        /// <summary>
        /// Empty: stop. Byte 1: start with the module setup's Q, session and rounds. Q, session,
        /// rounds: start with those.
        /// </summary>
        private Answer InventoryStream(Request r)
        {
            if (r.Remaining == 0)
            {
                StopInventoryStream();
                return Answer.Ok(new byte[0]);
            }
            int q = mSetup[5][0], session = mSetup[6][0], rounds = mSetup[7][0];
            if (r.Remaining >= 3)
            {
                q = r.Byte();
                session = r.Byte();
                rounds = r.Byte();
            }
            else if (r.Byte() != 1)
            {
                return Answer.Error(STATUS_INVALID_PARAMETER);
            }
            if (q > 15 || session > 3)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            StartInventoryStream(new InventoryRun { Q = q, Rounds = rounds, Pick = t => true, Code = NOTIFY_INVENTORY });
            return Answer.Ok(new byte[0]);
        }

        /// <summary>
        /// Gen2 select: the filters set SL (target 4) or a session's inventoried flag (targets
        /// 0-3, asserted = A) from fresh state; the inventory takes the tags whose SL fits the
        /// select state (2 not SL, 3 SL, else all) and whose session flag is the target (A, B or
        /// both).
        /// </summary>
        private static bool Gen2Pick(SimTag t, List<ExFilter> filters, int session, int target, int selState)
        {
            bool[] asserted = new bool[5];
            for (int s = 0; s < 4; s++)
                asserted[s] = true;
            foreach (ExFilter f in filters)
            {
                bool match = t.Matches(f.Bank, f.Address, f.BitLen, f.Mask);
                int effect = match ? MatchEffect[f.Action] : NonMatchEffect[f.Action];
                if (effect == 1)
                    asserted[f.Target] = true;
                else if (effect == 2)
                    asserted[f.Target] = false;
                else if (effect == 3)
                    asserted[f.Target] = !asserted[f.Target];
            }
            bool sl = asserted[4];
            if ((selState == 2 && sl) || (selState == 3 && !sl))
                return false;
            return target == 2 || (asserted[session] ? 0 : 1) == target;
        }

        /// <summary>
        /// Inventories the live tags that pick takes. Q 0 adapts Q to the tag count; rounds 0 is
        /// one round. The tags take slots by their EPC and the round, and slots shared by several
        /// tags count as collisions, which the reader resolves within the round.
        /// </summary>
        private Round RunRound(int q, int rounds, Func<SimTag, bool> pick)
        {
            Round res = new Round();
            foreach (SimTag t in Tags)
                if (!t.Killed && pick(t))
                    res.Found.Add(t);
            res.Rounds = rounds > 0 ? rounds : 1;
            if (q == 0)
            {
                while ((1 << q) < res.Found.Count)
                    q++;
            }
            res.Q = q;
            for (int round = 0; round < res.Rounds; round++)
            {
                Dictionary<int, int> slots = new Dictionary<int, int>();
                foreach (SimTag t in res.Found)
                {
                    byte[] epc = t.Epc;
                    int slot = (int)((NurApi.CRC16.Calc(epc, 0, epc.Length) ^ (uint)(mHop * 977 + round * 131)) % (1u << q));
                    int n;
                    slots.TryGetValue(slot, out n);
                    slots[slot] = n + 1;
                }
                foreach (int n in slots.Values)
                    if (n > 1)
                        res.Collisions++;
            }
            res.Channel = mHop % CHANNELS;
            mHop++;
            return res;
        }

        /// <summary>
        /// Puts the found tags into the tag buffer; a known EPC gets the new metadata.
        /// </summary>
        private Round Store(Round res)
        {
            foreach (SimTag t in res.Found)
            {
                SeenTag seen = new SeenTag(t, res.Channel);
                int i = mTagBuffer.FindIndex(b => NurApi.MemCompare(b.Epc, seen.Epc));
                if (i >= 0)
                    mTagBuffer[i] = seen;
                else
                    mTagBuffer.Add(seen);
            }
            return res;
        }

        /// <summary>
        /// Inventory results: found, in buffer (words), rounds, collisions (word), Q.
        /// </summary>
        private Packet Result(Round res)
        {
            return new Packet().Word(res.Found.Count).Word(mTagBuffer.Count).Byte(res.Rounds)
                .Word(res.Collisions).Byte(res.Q);
        }

        private Answer TagBuffer(bool meta)
        {
            lock (mTagLock)
            {
                Packet p = new Packet();
                DateTime now = DateTime.UtcNow;
                foreach (SeenTag s in mTagBuffer)
                {
                    if (meta)
                        PutRecord(p, s, now);
                    else
                        p.Byte(s.Epc.Length).Bytes(s.Epc);
                }
                return Answer.Ok(p);
            }
        }

        /// <summary>
        /// Metadata record (NurCmdGetIdBuffer layout); the timestamp is the age in ms. The
        /// simulated tags have no XPC (PC bit XI clear) and the inventory reads no IR data.
        /// </summary>
        private static void PutRecord(Packet p, SeenTag s, DateTime now)
        {
            int age = (int)Math.Min(0xFFFF, (now - s.Seen).TotalMilliseconds);
            p.Byte(s.Rssi).Byte(s.Scaled).Word(age).Dword(BASE_FREQ_KHZ + (uint)s.Channel * CHANNEL_SPACING_KHZ)
                .Word(s.Pc).Byte(s.Channel).Byte(s.Antenna).Word(0).Word(0).Byte(0).Byte(s.Epc.Length).Bytes(s.Epc);
        }

        private void StartInventoryStream(InventoryRun run)
        {
            lock (mTagLock)
            {
                mStream = run;
                StartStream("inventory", STREAM_PERIOD_MS, () => StreamTick(run));
            }
        }

        private void StopInventoryStream()
        {
            lock (mTagLock)
            {
                mStream = null;
                StopStream("inventory");
            }
        }

        /// <summary>
        /// One stream notification: stopped, rounds, collisions (word), Q, then the tags' records.
        /// </summary>
        private void StreamTick(InventoryRun run)
        {
            lock (mTagLock)
            {
                if (mStream != run)
                    return;
                Round res = RunRound(run.Q, run.Rounds, run.Pick);
                mLastStreamRound = res;
                run.Sent++;
                bool stop = StreamNotificationLimit > 0 && run.Sent >= StreamNotificationLimit;
                if (stop)
                    StopInventoryStream();
                Packet p = new Packet().Byte(stop ? 1 : 0).Byte(res.Rounds).Word(res.Collisions).Byte(res.Q);
                DateTime now = DateTime.UtcNow;
                foreach (SimTag t in res.Found)
                    PutRecord(p, new SeenTag(t, res.Channel), now);
                Notify(run.Code, p.ToArray());
            }
        }

        /// <summary>
        /// Scan time (word); answers the strongest live tag: RSSI, scaled RSSI, EPC length, EPC.
        /// </summary>
        private Answer ScanSingle(Request r)
        {
            r.Word();
            SimTag best = null;
            foreach (SimTag t in Tags)
                if (!t.Killed && (best == null || t.Rssi > best.Rssi))
                    best = t;
            if (best == null)
                return Answer.Error(STATUS_NO_TAG);
            byte[] epc = best.Epc;
            return Answer.Ok(new Packet().Byte(best.Rssi).Byte(best.ScaledRssi).Byte(epc.Length).Bytes(epc));
        }

        /// <summary>
        /// Trace flags, bank, bit address (dword), mask bit length (word), mask. StopContinuous
        /// stops the trace stream; StartContinuous starts it and answers the tag if it is there;
        /// else the matching tag is answered, or no tag.
        /// </summary>
        private Answer TraceTag(Request r)
        {
            int flags = r.Byte();
            TraceRun run = new TraceRun { Bank = r.Byte(), Address = r.Dword(), BitLen = r.Word() };
            run.Mask = r.Bytes(NurApi.BitLenToByteLen(run.BitLen));
            run.NoEpc = (flags & (int)TraceTagFlag.NoEPC) != 0;
            if (run.Bank > 3)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            lock (mTagLock)
            {
                if ((flags & (int)TraceTagFlag.StopContinuous) != 0)
                {
                    mTrace = null;
                    StopStream("trace");
                    return Answer.Ok(new byte[0]);
                }
                SimTag t = TraceMatch(run);
                if ((flags & (int)TraceTagFlag.StartContinuous) != 0)
                {
                    mTrace = run;
                    StartStream("trace", STREAM_PERIOD_MS, () => TraceTick(run));
                    return Answer.Ok(t == null ? new byte[0] : TraceRecord(t, run));
                }
                if (t == null)
                    return Answer.Error(STATUS_NO_TAG);
                return Answer.Ok(TraceRecord(t, run));
            }
        }

        private SimTag TraceMatch(TraceRun run)
        {
            foreach (SimTag t in Tags)
                if (!t.Killed && t.Matches(run.Bank, run.Address, run.BitLen, run.Mask))
                    return t;
            return null;
        }

        private static byte[] TraceRecord(SimTag t, TraceRun run)
        {
            byte[] epc = run.NoEpc ? new byte[0] : t.Epc;
            return new Packet().Byte(t.Rssi).Byte(t.ScaledRssi).Byte(t.AntennaId).Byte(epc.Length).Bytes(epc).ToArray();
        }

        private void TraceTick(TraceRun run)
        {
            lock (mTagLock)
            {
                if (mTrace != run)
                    return;
                SimTag t = TraceMatch(run);
                if (t != null)
                    Notify(NOTIFY_TRACETAG, TraceRecord(t, run));
            }
        }
    }
}
