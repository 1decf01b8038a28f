using System;
using NurApiDotNet;
using StandIn;

namespace NurApiDotNet.Tests
{
    /// <summary>
    /// A NurApi connected to a fresh stand-in reader, as a library caller joins them.
    /// </summary>
    public sealed class Reader : IDisposable
    {
        public readonly StandInReader Device = new StandInReader();
        public readonly NurApi Api = new NurApi();

        public Reader()
        {
            Api.Connect(Device, new Uri("standin://reader"));
        }

        public void Dispose()
        {
            Api.Dispose();
        }
    }
}
