using System;

namespace NurApiDotNet
{
    /// <summary>
    /// Bytes received from or written to a transport.
    /// </summary>
    public class NurTransportDataArgs : EventArgs
    {
        /// <summary>Data buffer.</summary>
        public byte[] buffer;
        /// <summary>Number of valid bytes in buffer.</summary>
        public int count;

        public NurTransportDataArgs(byte[] buffer, int count)
        {
            this.buffer = buffer;
            this.count = count;
        }
    }

    /// <summary>
    /// A log message; level is a LogLevel bit.
    /// </summary>
    public class NurTransportLogArgs : EventArgs
    {
        /// <summary>LogLevel bit of the message.</summary>
        public int level;
        /// <summary>Message text.</summary>
        public string message;

        public NurTransportLogArgs(int level, string message)
        {
            this.level = level;
            this.message = message;
        }
    }

    /// <summary>
    /// Raised when the transport needs the user's permission before it can connect.
    /// </summary>
    public class NurTransportPermissionRequiredArgs : EventArgs
    {
    }

    /// <summary>
    /// A device found by discovery.
    /// </summary>
    public class NurDeviceDiscoveryEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Accessory event parsed from an accessory notification.
    /// </summary>
    public class NurEventAccessory
    {
        /// <summary>Event type.</summary>
        public NurApi.AccessoryEventType type;
        /// <summary>Event source.</summary>
        public NurApi.AccessorySensorSource source;
        /// <summary>Event data, such as the barcode text.</summary>
        public byte[] dataBuffer;
    }
}
