using System;
using System.Collections.Generic;
using NurApiDotNet.Commands;
using NurApiDotNet.Exceptions;
using StandIn;
using Xunit;

namespace NurApiDotNet.Tests
{
    /// <summary>
    /// Connection, reader information and settings (jobs 1 to 3), and the rules they rest on.
    /// </summary>
    public class ReaderTests
    {
        [Fact]
        public void ConnectsAndDisconnects()
        {
            var api = new NurApi();
            Assert.Throws<NurApiException>(() => new NurCmdGetMode().Execute(api));

            api.Connect(new StandInReader(), new Uri("standin://reader"));
            Assert.True(api.IsConnected());
            Assert.Equal("A", new NurCmdGetMode().Execute(api));

            api.Dispose();
            Assert.False(api.IsConnected());
            Assert.Throws<NurApiException>(() => new NurCmdGetMode().Execute(api));
        }

        [Fact]
        public void ReadsReaderInformation()
        {
            using var r = new Reader();
            Assert.Equal(r.Device.FwInfo, new NurCmdGetFwInfo().Execute(r.Api));
            Assert.Equal(2048u, new NurCmdGetSystem().Execute(r.Api).szTagBuffer);
            Assert.Equal((int)StandInReader.MCU_ARCH, new NurCmdMCUArch(StandInReader.MCU_ARCH).Execute(r.Api, null).actualArch);

            NurApi.EthConfig eth = new NurCmdGetEthConfig().Execute(r.Api);
            Assert.Equal("Stand-in", eth.title);
            Assert.Equal(new byte[] { 127, 0, 0, 1 }, eth.ip);
            Assert.Equal(4333, eth.serverPort);
            Assert.Equal(8, eth.reserved.Length);
        }

        [Fact]
        public void McuArchMismatchThrows()
        {
            using var r = new Reader();
            var cmd = new NurCmdMCUArch(StandInReader.MCU_ARCH + 1);
            Assert.Throws<NurApiException>(() => cmd.Execute(r.Api, null));
            Assert.Equal(StandInReader.STATUS_MISMATCH, cmd.GetStatus());
            Assert.Equal((int)StandInReader.MCU_ARCH, cmd.GetResponse().actualArch);
        }

        [Fact]
        public void LoadSetupWritesFlaggedFieldsAndReadsThemBack()
        {
            using var r = new Reader();
            var setup = new NurApi.ModuleSetup
            {
                txLevel = 7,
                regionId = 3,
                inventoryQ = 99, // not flagged: must not be written
                readRssiFilter = new NurApi.RssiFilter(-70, -20),
                antPowerEx = new int[32],
            };
            setup.antPowerEx[31] = -5;
            int flags = (int)(SetupFlags.TxLevel | SetupFlags.Region | SetupFlags.ReadRssiFilter | SetupFlags.PerAntennaPowerEx);
            Assert.Equal(flags, new NurCmdLoadSetup(setup, flags).Execute(r.Api).ReturnedFlags);
            Assert.Equal(flags, new NurCmdLoadSetup(flags).Execute(r.Api).ReturnedFlags);

            NurApi.ModuleSetup read = new NurCmdLoadSetup().Execute(r.Api);
            Assert.Equal(0x7FFFFFFF, read.ReturnedFlags);
            Assert.Equal(7, read.txLevel);
            Assert.Equal(3, read.regionId);
            Assert.Equal(0, read.inventoryQ);
            Assert.Equal(new NurApi.RssiFilter(-70, -20), read.readRssiFilter);
            Assert.Equal(-5, read.antPowerEx[31]);
            Assert.Equal(160000, read.linkFreq);
        }

        [Fact]
        public void InventoryReadConfigIsSetAndRead()
        {
            using var r = new Reader();
            var ir = new NurApi.IrInformation { active = true, type = (int)InventoryReadType.DataOnly, bank = 2, wAddress = 0x10002, wLength = 4 };
            new NurCmdInvReadConfig(ir).Execute(r.Api);
            new NurCmdInvReadConfig(false).Execute(r.Api);

            NurApi.IrInformation read = new NurCmdInvReadConfig().Execute(r.Api);
            Assert.False(read.active);
            Assert.Equal(1, read.type);
            Assert.Equal(2, read.bank);
            Assert.Equal(0x10002u, read.wAddress);
            Assert.Equal(4, read.wLength);
        }

        [Fact]
        public void GpioConfigIsSetAndRead()
        {
            using var r = new Reader();
            var entries = new NurApi.GpioEntry[8];
            for (int i = 0; i < 8; i++)
                entries[i] = new NurApi.GpioEntry { available = i == 2, enabled = true, type = 1, edge = 2, action = 3 };
            new NurCmdGPIOConfig(entries).Execute(r.Api);

            NurApi.GpioEntry[] read = new NurCmdGPIOConfig().Execute(r.Api);
            Assert.Equal(8, read.Length);
            Assert.True(read[2].enabled);
            Assert.Equal(3, read[2].action);
            Assert.False(read[3].enabled);

            NurApi.GpioStatus status = new NurCmdGetGPIO(2).Execute(r.Api);
            Assert.True(status.enabled);
            Assert.Equal(1, status.type);
        }

        [Fact]
        public void ErrorStatusThrowsAndKeepsStatus()
        {
            using var r = new Reader();
            var cmd = new NurCmdGetGPIO(9); // no such GPIO: the bit falls out of the flag byte
            Assert.Throws<NurApiException>(() => cmd.Execute(r.Api));
            Assert.Equal(StandInReader.STATUS_INVALID_PARAMETER, cmd.GetStatus());
        }

        [Fact]
        public void MissingOrCorruptReplyTimesOutAndReaderRecovers()
        {
            using var r = new Reader();
            r.Api.CommLongTimeoutMilliSec = 200;

            r.Device.Mute = true;
            Assert.Throws<NurApiException>(() => new NurCmdInventory().Execute(r.Api));
            r.Device.Mute = false;

            // This reply's CRC holds a start byte.
            r.Device.FwInfo = "NAME=Bench;FWVER=3.1.4;SERIAL=DRV00368";
            r.Device.CorruptNextReply = true;
            Assert.Throws<NurApiException>(() => new NurCmdGetFwInfo().Execute(r.Api));
            r.Api.ResetToTarget(0, false);

            r.Api.Disconnect();
            r.Api.Connect(new StandInReader(), new Uri("standin://reader"));
            r.Api.ResetToTarget(0, false);
        }

        [Fact]
        public void LogEventFollowsLevelMask()
        {
            using var r = new Reader();
            var messages = new List<string>();
            r.Api.LogEvent += (s, e) => messages.Add(e.message);

            new NurCmdLoadSetup().Execute(r.Api);
            Assert.Empty(messages);

            r.Api.LogLevelMask = (int)LogLevel.VERBOSE;
            new NurCmdLoadSetup().Execute(r.Api);
            Assert.Contains("Get setup: ALL", messages);
        }

        [Theory]
        [InlineData(12500, 0, 0, 12.5)]
        [InlineData(300, 400, 10, 33.979)]
        [InlineData(0, 0, 10, 0.0)]
        public void ReflectedPowerInDbm(int i, int q, int div, double dBm)
        {
            var info = new NurApi.ReflectedPowerInfo { iPart = i, qPart = q, div = div };
            Assert.Equal(dBm, info.dBm, 3);
        }

        [Fact]
        public void DataClassRules()
        {
            Assert.Equal("2.0-D", new NurApi.ReaderInfo { swVerMajor = 2, swVerMinor = 0, devBuild = 'D' }.GetVersionString());

            var versions = new NurApi.ModuleVersions { primaryVersion = "5.1", secondaryVersion = "2.0", isApplicationMode = true };
            Assert.Equal(("5.1", "2.0"), (versions.applicationVersion, versions.bootloaderVersion));
            versions.isApplicationMode = false;
            Assert.Equal(("2.0", "5.1"), (versions.applicationVersion, versions.bootloaderVersion));

            Assert.Equal(new NurApi.RssiFilter(1, 2), new NurApi.RssiFilter(1, 2));
            Assert.NotEqual(new NurApi.RssiFilter(1, 2), new NurApi.RssiFilter(2, 1));

            var setup = new NurApi.ModuleSetup { txLevel = 5 };
            var clone = (NurApi.ModuleSetup)setup.Clone();
            clone.txLevel = 6;
            Assert.Equal(5, setup.txLevel);
            Assert.Same(setup.antPowerEx, clone.antPowerEx);
        }
    }
}
