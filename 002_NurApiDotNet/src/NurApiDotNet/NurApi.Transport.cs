using System;
using System.Collections.Generic;
using System.Threading;
using NurApiDotNet.Commands;
using NurApiDotNet.Exceptions;

namespace NurApiDotNet
{
    public partial class NurApi
    {
        // Frame layout, for commands, replies and notifications alike:
        // 0xA5, length word, flags word, command code, [status in replies and notifications],
        // payload, then the CRC16 word over everything after the start byte. The length word counts
        // the command code, the status and the payload.
        internal const byte FRAME_START = 0xA5;
        internal const int FRAME_LEN_POS = 1;
        internal const int FRAME_FLAGS_POS = 3;
        internal const int FRAME_CMD_POS = 5;
        internal const int FRAME_STATUS_POS = 6;
        internal const int FRAME_PAYLOAD_POS = 7;
        internal const int FRAME_HEADER_SIZE = 5;

        /// <summary>
        /// Reply timeout in milliseconds of the commands that talk to tags.
        /// </summary>
        public int CommLongTimeoutMilliSec = 5000;

        /// <summary>
        /// Log levels (LogLevel bits) that reach LogEvent.
        /// </summary>
        public int LogLevelMask = (int)LogLevel.ERROR;

        /// <summary>
        /// Log messages of this API and of its transport, filtered by LogLevelMask.
        /// </summary>
        public event EventHandler<NurTransportLogArgs> LogEvent;

        private INurTransport mTransport;
        private NurTransportStatus mTransportStatus = NurTransportStatus.Disconnected;
        private readonly object mExchangeLock = new object();
        private readonly object mRxLock = new object();
        private readonly List<byte> mRxBuffer = new List<byte>();
        private int mPendingCmd = -1;
        private byte[] mPendingReply;
        private readonly ManualResetEventSlim mReplyEvent = new ManualResetEventSlim(false);

        /// <summary>
        /// Connects to a reader through the given transport.
        /// </summary>
        /// <param name="transport">Transport that reaches the reader.</param>
        /// <param name="uri">Address of the reader, in the transport's scheme.</param>
        public void Connect(INurTransport transport, Uri uri)
        {
            Disconnect();
            lock (mRxLock)
                mRxBuffer.Clear();
            mTransport = transport;
            transport.TransportStatusChanged += OnTransportStatusChanged;
            transport.TransportDataReceived += OnTransportDataReceived;
            transport.TransportLog += OnTransportLog;
            transport.Connect(uri);
            mTransportStatus = transport.GetStatus();
            VLog(() => "Connect " + uri + ": " + mTransportStatus);
        }

        /// <summary>
        /// Disconnects the transport; does nothing when not connected.
        /// </summary>
        public void Disconnect()
        {
            INurTransport transport = mTransport;
            if (transport == null)
                return;
            mTransport = null;
            mTransportStatus = NurTransportStatus.Disconnected;
            transport.Disconnect();
            transport.TransportStatusChanged -= OnTransportStatusChanged;
            transport.TransportDataReceived -= OnTransportDataReceived;
            transport.TransportLog -= OnTransportLog;
            mInventoryStreamRunning = false;
            mTraceStreamRunning = false;
            mNxpAlarmStreamRunning = false;
        }

        /// <summary>
        /// Tells whether the transport is connected to a reader.
        /// </summary>
        public bool IsConnected()
        {
            return mTransport != null && mTransportStatus == NurTransportStatus.Connected;
        }

        /// <summary>
        /// Disconnects the reader.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

        internal void ThrowIfNotConnected()
        {
            if (!IsConnected())
                throw new NurApiException("Not connected", "ThrowIfNotConnected", "NurApi.Transport.cs", 104);
        }

        internal void ELog(string msg)
        {
            Log(LogLevel.ERROR, () => msg);
        }

        internal void ELog(Func<string> msg)
        {
            Log(LogLevel.ERROR, msg);
        }

        internal void VLog(Func<string> msg)
        {
            Log(LogLevel.VERBOSE, msg);
        }

        private void Log(LogLevel level, Func<string> msg)
        {
            var handler = LogEvent;
            if (handler != null && (LogLevelMask & (int)level) != 0)
                handler(this, new NurTransportLogArgs((int)level, msg()));
        }

        private void OnTransportLog(object sender, NurTransportLogArgs e)
        {
            Log((LogLevel)e.level, () => e.message);
        }

        private void OnTransportStatusChanged(object sender, NurTransportStatus status)
        {
            mTransportStatus = status;
            VLog(() => "Transport status: " + status);
        }

        /// <summary>
        /// Sends one command frame and waits for the reply frame with the same command code.
        /// </summary>
        /// <returns>The whole reply frame.</returns>
        internal byte[] Transceive(int cmd, int flags, byte[] payload, int payloadLen, int timeoutMs, CancellationTokenSource ct)
        {
            byte[] frame = new byte[FRAME_HEADER_SIZE + 1 + payloadLen + 2];
            frame[0] = FRAME_START;
            NurPacket.PacketWord(frame, FRAME_LEN_POS, 1 + payloadLen);
            NurPacket.PacketWord(frame, FRAME_FLAGS_POS, flags);
            frame[FRAME_CMD_POS] = (byte)cmd;
            Array.Copy(payload, 0, frame, FRAME_CMD_POS + 1, payloadLen);
            NurPacket.PacketWord(frame, frame.Length - 2, CRC16.Calc(frame, 1, frame.Length - 3));

            lock (mExchangeLock)
            {
                lock (mRxLock)
                {
                    mPendingCmd = cmd;
                    mPendingReply = null;
                    mReplyEvent.Reset();
                }
                VLog(() => String.Format("TX cmd 0x{0:X2}, {1} bytes", cmd, payloadLen));
                mTransport.WriteData(frame, frame.Length);

                bool replied;
                try
                {
                    replied = mReplyEvent.Wait(timeoutMs, ct != null ? ct.Token : CancellationToken.None);
                }
                finally
                {
                    lock (mRxLock)
                        mPendingCmd = -1;
                }
                if (!replied)
                {
                    // What is left of a lost or broken reply would hold up the frames after it.
                    lock (mRxLock)
                        mRxBuffer.Clear();
                    throw new NurApiException(String.Format("No reply to command 0x{0:X2} in {1} ms", cmd, timeoutMs),
                        "Transceive", "NurApi.Transport.cs", 180);
                }
                return mPendingReply;
            }
        }

        private void OnTransportDataReceived(object sender, NurTransportDataArgs e)
        {
            List<byte[]> notifications = new List<byte[]>();
            lock (mRxLock)
            {
                for (int i = 0; i < e.count; i++)
                    mRxBuffer.Add(e.buffer[i]);

                byte[] frame;
                while ((frame = TakeFrame()) != null)
                {
                    int cmd = frame[FRAME_CMD_POS];
                    if (cmd >= (int)CMD_NOTIFY.NUR_NOTIFY_BOOT)
                    {
                        notifications.Add(frame);
                    }
                    else if (cmd == mPendingCmd && !mReplyEvent.IsSet)
                    {
                        mPendingReply = frame;
                        mReplyEvent.Set();
                    }
                    else
                    {
                        ELog(() => String.Format("Unexpected reply to command 0x{0:X2}", cmd));
                    }
                }
            }
            // Notifications are raised outside the receive lock so that a handler may send commands.
            foreach (byte[] frame in notifications)
            {
                try
                {
                    HandleNotification(frame[FRAME_CMD_POS], frame, FRAME_PAYLOAD_POS,
                        NurPacket.BytesToWord(frame, FRAME_LEN_POS) - 2);
                }
                catch (Exception ex)
                {
                    ELog(() => "Notification handler failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Removes the first whole frame from the receive buffer; bytes before a start byte and the
        /// start byte of a frame whose CRC does not match are dropped. Transceive empties the buffer
        /// when a reply does not come in time.
        /// </summary>
        private byte[] TakeFrame()
        {
            while (mRxBuffer.Count > 0)
            {
                if (mRxBuffer[0] != FRAME_START)
                {
                    mRxBuffer.RemoveAt(0);
                    continue;
                }
                if (mRxBuffer.Count < FRAME_HEADER_SIZE)
                    return null;
                int len = mRxBuffer[FRAME_LEN_POS] | (mRxBuffer[FRAME_LEN_POS + 1] << 8);
                int total = FRAME_HEADER_SIZE + len + 2;
                if (mRxBuffer.Count < total)
                    return null;

                byte[] frame = mRxBuffer.GetRange(0, total).ToArray();
                if (len >= 2 && CRC16.Calc(frame, 1, total - 3) == NurPacket.BytesToWord(frame, total - 2))
                {
                    mRxBuffer.RemoveRange(0, total);
                    return frame;
                }
                ELog("Frame CRC error, frame dropped");
                mRxBuffer.RemoveAt(0);
            }
            return null;
        }

        /// <summary>
        /// Passes a notification to the part of the API that handles its code.
        /// </summary>
        private void HandleNotification(int code, byte[] data, int offset, int dataLen)
        {
            switch ((CMD_NOTIFY)code)
            {
                case CMD_NOTIFY.NUR_NOTIFY_INVENTORY:
                case CMD_NOTIFY.NUR_NOTIFY_INVENTORYEX:
                    OnInventoryNotification(code, data, offset, dataLen);
                    break;
                case CMD_NOTIFY.NUR_NOTIFY_TRACETAG:
                    OnTraceTagNotification(data, offset, dataLen);
                    break;
                case CMD_NOTIFY.NUR_NOTIFY_NXPALARM:
                    OnNxpAlarmNotification(data, offset, dataLen);
                    break;
                case CMD_NOTIFY.NUR_NOTIFY_BLE_ACCESSORY:
                    OnAccessoryNotification(data, offset, dataLen);
                    break;
                default:
                    VLog(() => String.Format("Notification 0x{0:X2} not handled", code));
                    break;
            }
        }
    }
}
