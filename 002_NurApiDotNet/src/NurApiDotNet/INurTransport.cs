/*
 * Sets the contract for a reader connection: Connect and Disconnect change the state that
 * GetStatus and TransportStatusChanged report, WriteData sends bytes, and TransportDataReceived
 * delivers incoming bytes.
 */
using System;

namespace NurApiDotNet
{
    public interface INurTransport
    {
        event EventHandler<NurTransportStatus> TransportStatusChanged;
        event EventHandler<NurTransportDataArgs> TransportDataReceived;
        event EventHandler<NurTransportDataArgs> TransportDataWritten;
        event EventHandler<NurTransportLogArgs> TransportLog;
        event EventHandler<NurTransportPermissionRequiredArgs> TransportPermissionRequired;

        NurTransportFlags Flags { get; }

        string Scheme { get; set; }

        int LogLevel { get; set; }

        void Initialize(object[] platformParameters);

        void Connect(Uri uri);

        void Disconnect();

        void CheckPermissions(Uri uri);

        NurTransportStatus GetStatus();

        /// <summary>
        /// Declared directly rather than by inheriting IDisposable, so a using statement cannot
        /// take a variable typed as INurTransport.
        /// </summary>
        void Dispose();

        int WriteData(byte[] Buffer, int Len);
    }
}
