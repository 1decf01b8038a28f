// Stand-in reader: a simulated UHF RFID reader module for the examples and tests. It is not part
// of the product and stands for the device we do not have; a NurApi caller hands it in as the
// transport. It parses the command frames NurApi writes, runs each command on its simulated state
// and answers with a reply frame; unknown commands get an error status.
using System;
using System.Collections.Generic;
using System.Threading;
using NurApiDotNet;

namespace StandIn
{
    public partial class StandInReader : INurTransport
    {
        // Statuses of this stand-in's replies.
        public const int STATUS_INVALID_COMMAND = 1;
        public const int STATUS_INVALID_LENGTH = 2;
        public const int STATUS_INVALID_PARAMETER = 3;
        public const int STATUS_MISMATCH = 5;
        public const int STATUS_NO_TAG = 6;
        public const int STATUS_TAG_ERROR = 7;
        public const int STATUS_WRONG_PASSWORD = 8;

        private const byte FRAME_START = 0xA5;

        public event EventHandler<NurTransportStatus> TransportStatusChanged;
        public event EventHandler<NurTransportDataArgs> TransportDataReceived;
        public event EventHandler<NurTransportDataArgs> TransportDataWritten;
        public event EventHandler<NurTransportLogArgs> TransportLog;
#pragma warning disable CS0067 // The stand-in needs no permission to connect.
        public event EventHandler<NurTransportPermissionRequiredArgs> TransportPermissionRequired;
#pragma warning restore CS0067

        /// <summary>
        /// When true the device answers nothing, as if it hung.
        /// </summary>
        public bool Mute;

        /// <summary>
        /// When true the next reply is sent with a broken CRC.
        /// </summary>
        public bool CorruptNextReply;

        /// <summary>
        /// Tags in the field.
        /// </summary>
        public List<SimTag> Tags = new List<SimTag>();

        private readonly Dictionary<int, Func<Request, Answer>> mHandlers = new Dictionary<int, Func<Request, Answer>>();
        private readonly List<byte> mRx = new List<byte>();
        private readonly object mSendLock = new object();
        private NurTransportStatus mStatus = NurTransportStatus.Disconnected;
        private readonly Dictionary<string, Timer> mStreams = new Dictionary<string, Timer>();

        public StandInReader()
        {
            Tags.Add(new SimTag("300833B2DDD9014000000001", "E27CBD3AACA22AC90F94C97B"));
            Tags.Add(new SimTag("300833B2DDD9014000000002", "E2A0669B42F53522E87E4A65"));
            Tags.Add(new SimTag("E20000172211018918305A3C", "E29CFCE957DE6EB7D85AFFFB"));
            RegisterInfo();
            RegisterTags();
            RegisterAccess();
            RegisterSecurity();
            RegisterWLan();
        }

        public NurTransportFlags Flags => NurTransportFlags.None;

        public string Scheme { get; set; } = "standin";

        public int LogLevel { get; set; }

        public void Initialize(object[] platformParameters)
        {
        }

        /// <summary>
        /// Connect ignores the uri and cannot fail in this stub: it reports Connecting and then
        /// Connected at once. A real transport opens a link to the device the uri names, and that
        /// can fail.
        /// </summary>
        public void Connect(Uri uri)
        {
            SetStatus(NurTransportStatus.Connecting);
            SetStatus(NurTransportStatus.Connected);
        }

        public void Disconnect()
        {
            StopStreams();
            SetStatus(NurTransportStatus.Disconnected);
        }

        public void CheckPermissions(Uri uri)
        {
        }

        public NurTransportStatus GetStatus()
        {
            return mStatus;
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Takes bytes written by the host; each whole command frame is run and answered.
        /// </summary>
        public int WriteData(byte[] Buffer, int Len)
        {
            if (mStatus != NurTransportStatus.Connected)
                return 0;
            TransportDataWritten?.Invoke(this, new NurTransportDataArgs(Buffer, Len));
            List<Request> requests = new List<Request>();
            lock (mRx)
            {
                for (int i = 0; i < Len; i++)
                    mRx.Add(Buffer[i]);
                Request r;
                while ((r = TakeRequest()) != null)
                    requests.Add(r);
            }
            foreach (Request r in requests)
                Reply(r);
            return Len;
        }

        private Request TakeRequest()
        {
            while (mRx.Count > 0 && mRx[0] != FRAME_START)
                mRx.RemoveAt(0);
            if (mRx.Count < 5)
                return null;
            int len = mRx[1] | (mRx[2] << 8);
            if (mRx.Count < 5 + len + 2)
                return null;
            byte[] frame = mRx.GetRange(0, 5 + len + 2).ToArray();
            if (len < 1 || NurApi.CRC16.Calc(frame, 1, frame.Length - 3) != NurPacket.BytesToWord(frame, frame.Length - 2))
            {
                Log("Command frame CRC error");
                mRx.RemoveAt(0);
                return null;
            }
            mRx.RemoveRange(0, frame.Length);
            byte[] payload = new byte[len - 1];
            Array.Copy(frame, 6, payload, 0, payload.Length);
            return new Request(frame[5], NurPacket.BytesToWord(frame, 3), payload);
        }

        private void Reply(Request r)
        {
            Func<Request, Answer> handler;
            Answer a;
            if (!mHandlers.TryGetValue(r.Cmd, out handler))
            {
                a = StandIn.Answer.Error(STATUS_INVALID_COMMAND);
            }
            else
            {
                try
                {
                    a = handler(r);
                }
                catch (IndexOutOfRangeException)
                {
                    a = StandIn.Answer.Error(STATUS_INVALID_LENGTH);
                }
                catch (ArgumentException)
                {
                    a = StandIn.Answer.Error(STATUS_INVALID_LENGTH);
                }
            }
            if (Mute)
                return;
            bool corrupt = CorruptNextReply;
            CorruptNextReply = false;
            Send(r.Cmd, a.Status, a.Payload, corrupt);
        }

        /// <summary>
        /// Sends a notification frame (code 0x80 and up) to the host.
        /// </summary>
        protected void Notify(int code, byte[] payload)
        {
            if (mStatus == NurTransportStatus.Connected)
                Send(code, 0, payload, false);
        }

        private void Send(int cmd, int status, byte[] payload, bool corrupt)
        {
            payload = payload ?? new byte[0];
            byte[] frame = new byte[5 + 2 + payload.Length + 2];
            frame[0] = FRAME_START;
            NurPacket.PacketWord(frame, 1, 2 + payload.Length);
            frame[5] = (byte)cmd;
            frame[6] = (byte)status;
            Array.Copy(payload, 0, frame, 7, payload.Length);
            int crc = NurApi.CRC16.Calc(frame, 1, frame.Length - 3);
            NurPacket.PacketWord(frame, frame.Length - 2, corrupt ? crc ^ 0xFFFF : crc);
            lock (mSendLock)
                TransportDataReceived?.Invoke(this, new NurTransportDataArgs(frame, frame.Length));
        }

        /// <summary>
        /// Starts (or restarts) a named stream that runs tick every periodMs until stopped.
        /// </summary>
        protected void StartStream(string name, int periodMs, Action tick)
        {
            lock (mStreams)
            {
                StopStream(name);
                mStreams[name] = new Timer(_ => tick(), null, periodMs, periodMs);
            }
        }

        protected void StopStream(string name)
        {
            lock (mStreams)
            {
                Timer t;
                if (mStreams.TryGetValue(name, out t))
                {
                    t.Dispose();
                    mStreams.Remove(name);
                }
            }
        }

        private void StopStreams()
        {
            lock (mStreams)
            {
                foreach (Timer t in mStreams.Values)
                    t.Dispose();
                mStreams.Clear();
            }
        }

        private void SetStatus(NurTransportStatus status)
        {
            mStatus = status;
            TransportStatusChanged?.Invoke(this, status);
        }

        private void Log(string msg)
        {
            TransportLog?.Invoke(this, new NurTransportLogArgs((int)NurApiDotNet.LogLevel.ERROR, "StandIn: " + msg));
        }

        /// <summary>
        /// Reads a singulation block when the command flags say one follows: bank, bit address,
        /// mask bit length (word) and mask. Returns the live tags that match, or all live tags
        /// without a block.
        /// </summary>
        protected List<SimTag> ReadSelection(Request r, int flags)
        {
            List<SimTag> found = new List<SimTag>();
            if ((flags & NurApiDotNet.Commands.NurRWSingulationBlock.SINGULATED_FLAG) != 0)
            {
                int bank = r.Byte();
                uint address = r.Dword();
                int bitLen = r.Word();
                byte[] mask = r.Bytes(NurApi.BitLenToByteLen(bitLen));
                foreach (SimTag t in Tags)
                    if (!t.Killed && t.Matches(bank, address, bitLen, mask))
                        found.Add(t);
            }
            else
            {
                foreach (SimTag t in Tags)
                    if (!t.Killed)
                        found.Add(t);
            }
            return found;
        }
    }

    /// <summary>
    /// A command frame taken by the stand-in, read field by field.
    /// </summary>
    public class Request
    {
        public readonly int Cmd;
        public readonly int Flags;
        public readonly byte[] Data;
        public int Pos;

        public Request(int cmd, int flags, byte[] data)
        {
            Cmd = cmd;
            Flags = flags;
            Data = data;
        }

        public int Remaining => Data.Length - Pos;

        public int Byte()
        {
            return Data[Pos++];
        }

        public int Word()
        {
            int v = NurPacket.BytesToWord(Data, Pos);
            Pos += 2;
            return v;
        }

        public uint Dword()
        {
            uint v = NurPacket.BytesToDword(Data, Pos);
            Pos += 4;
            return v;
        }

        public byte[] Bytes(int count)
        {
            byte[] b = new byte[count];
            Array.Copy(Data, Pos, b, 0, count);
            Pos += count;
            return b;
        }
    }

    /// <summary>
    /// A reply: status and payload.
    /// </summary>
    public class Answer
    {
        public int Status;
        public byte[] Payload;

        public static Answer Ok(byte[] payload)
        {
            return new Answer { Payload = payload };
        }

        public static Answer Ok(Packet p)
        {
            return new Answer { Payload = p.ToArray() };
        }

        public static Answer Error(int status)
        {
            return new Answer { Status = status };
        }
    }

    /// <summary>
    /// Builds a little-endian reply payload.
    /// </summary>
    public class Packet
    {
        private readonly List<byte> mData = new List<byte>();

        public Packet Byte(int v)
        {
            mData.Add((byte)v);
            return this;
        }

        public Packet Word(int v)
        {
            return Byte(v).Byte(v >> 8);
        }

        public Packet Dword(uint v)
        {
            return Word((int)(v & 0xFFFF)).Word((int)(v >> 16));
        }

        public Packet Bytes(byte[] b)
        {
            mData.AddRange(b);
            return this;
        }

        public byte[] ToArray()
        {
            return mData.ToArray();
        }
    }
}
