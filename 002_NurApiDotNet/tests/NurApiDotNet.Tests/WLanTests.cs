/*
 * Tests the WLAN calls of NurApi against the Reader's device. Results are checked through
 * WLanGetStatus, WLanGetProfile or the device's WLanFiles. Radio and scan show up as bits 0 and 1
 * of wlan_status, and profiles are numbered from 1 with at most seven kept. The out-of-range table
 * pairs each refused argument with a call, and the test checks that the API throws before any
 * frame reaches the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NurApiDotNet.Exceptions;
using Xunit;

namespace NurApiDotNet.Tests
{
    /// <summary>
    /// WLAN module (job 15): radio, scan, status, profiles and files, and their range checks.
    /// </summary>
    public class WLanTests
    {
        /// <summary>
        /// Status and profile strings arrive in fixed byte arrays padded with NULs; trimming them
        /// lets the tests compare with the string written.
        /// </summary>
        private static string Text(byte[] b) => Encoding.ASCII.GetString(b).TrimEnd('\0');

        /// <summary>
        /// Fills bytes with i*7+1 (1, 8, 15, ...), so any dropped or misplaced byte changes the
        /// content.
        /// </summary>
        private static byte[] Data(int length) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 1)).ToArray();

        [Fact]
        public void EnablesAndDisablesRadio()
        {
            using var r = new Reader();
            r.Api.WLanEnable(true);
            // Bit 0 of wlan_status follows the radio; the mask keeps other status bits out of the
            // check.
            Assert.Equal(1, r.Api.WLanGetStatus().wlan_status & 1);
            r.Api.WLanEnable(false);
            Assert.Equal(0, r.Api.WLanGetStatus().wlan_status & 1);
        }

        [Fact]
        public void EnablesScan()
        {
            using var r = new Reader();
            // Scan starts off, and bit 1 turns on once scan is enabled.
            Assert.Equal(0, r.Api.WLanGetStatus().wlan_status & 2);
            r.Api.WLanScanEnable(true);
            Assert.Equal(2, r.Api.WLanGetStatus().wlan_status & 2);
        }

        [Fact]
        public void StatusReportsProfilesAndConnection()
        {
            using var r = new Reader();
            // With one profile added and the radio on, status reports one profile, connection
            // status 1 and that profile's SSID as the connected network.
            r.Api.WLanAddProfile("Office", 2, "secret", 3);
            r.Api.WLanEnable(true);
            NurApi.WLanStatus s = r.Api.WLanGetStatus();
            Assert.Equal(1, s.profile_count);
            Assert.Equal(1, s.wlan_connection_status);
            Assert.Equal("Office", Text(s.connection_ssid));
            Assert.Equal(192, s.ip);
        }

        [Fact]
        public void AddsAndListsProfile()
        {
            using var r = new Reader();
            r.Api.WLanAddProfile("Office", 2, "secret", 3);
            // The first profile added sits at index 1, and its fields read back as given: security
            // type 2, the key and priority 3.
            NurApi.WLanProfile p = r.Api.WLanGetProfile(1);
            Assert.Equal(1, p.index);
            Assert.Equal("Office", Text(p.ssid));
            Assert.Equal(2, p.secType);
            Assert.Equal("secret", Text(p.secKey));
            Assert.Equal(3, p.priority);
        }

        [Fact]
        public void AddsEnterpriseProfile()
        {
            using var r = new Reader();
            r.Api.WLanAddEnterpriseProfile("Corp", "key", "alice", "guest", NurApi.WLAN_EAP_METHOD.PEAP0_MSCHAPv2, 5);
            NurApi.WLanProfile p = r.Api.WLanGetProfile(1);
            Assert.Equal(new[] { "Corp", "key", "alice", "guest" },
                new[] { Text(p.ssid), Text(p.secKey), Text(p.extUser), Text(p.anonUser) });
            // The EAP method is stored as its byte value.
            Assert.Equal((byte)NurApi.WLAN_EAP_METHOD.PEAP0_MSCHAPv2, p.eapMethod);
            Assert.Equal(5, p.priority);
        }

        [Fact]
        public void DeletesProfileByIndexAndAll()
        {
            using var r = new Reader();
            r.Api.WLanAddProfile("A", 0, "", 1);
            r.Api.WLanAddProfile("B", 0, "", 1);
            // Deleting index 1 leaves B at index 2 because indexes are not renumbered; index 1
            // then throws.
            r.Api.WLanDelProfile(1);
            Assert.Equal(1, r.Api.WLanGetStatus().profile_count);
            Assert.Throws<NurApiException>(() => r.Api.WLanGetProfile(1));
            Assert.Equal("B", Text(r.Api.WLanGetProfile(2).ssid));
            // Index 0 deletes every profile.
            r.Api.WLanDelProfile(0);
            Assert.Equal(0, r.Api.WLanGetStatus().profile_count);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(512)]
        [InlineData(1300)]
        public void WritesFileInSegments(int length)
        {
            using var r = new Reader();
            // The buffer is 10 bytes longer than the length, and only the first length bytes may
            // be stored. The lengths 0, 512 and 1300 cover an empty file and larger files written
            // in segments.
            byte[] buf = Data(length + 10);
            r.Api.WLanFileWrite("cert.pem", length, buf);
            Assert.Equal(buf.Take(length), r.Device.WLanFiles["cert.pem"]);
        }

        [Fact]
        public void RefusesCorruptedFile()
        {
            using var r = new Reader();
            // Damages the next segment the device receives; the write must throw and no file may
            // appear.
            r.Device.CorruptNextWLanSegment = true;
            Assert.Throws<NurApiException>(() => r.Api.WLanFileWrite("cert.pem", 1300, Data(1300)));
            Assert.Empty(r.Device.WLanFiles);
        }

        [Fact]
        public void DeletesFileByName()
        {
            using var r = new Reader();
            // A 64-character name is accepted, while the 65-character entries in the table are
            // refused.
            string name = new string('f', 64);
            r.Api.WLanFileWrite(name, 3, Data(3));
            Assert.True(r.Device.WLanFiles.ContainsKey(name));
            r.Api.WLanFileDelete(name);
            Assert.Empty(r.Device.WLanFiles);
            Assert.Throws<NurApiException>(() => r.Api.WLanFileDelete(name));
        }

        [Fact]
        public void RefusesEighthProfile()
        {
            using var r = new Reader();
            // Seven profiles fill the table. An eighth of either kind throws, and the count stays
            // 7.
            for (int i = 0; i < 7; i++)
                r.Api.WLanAddProfile("Net" + i, 2, "key", 0);
            Assert.Throws<NurApiException>(() => r.Api.WLanAddProfile("Net7", 2, "key", 0));
            Assert.Throws<NurApiException>(() =>
                r.Api.WLanAddEnterpriseProfile("Net7", "key", "u", "a", NurApi.WLAN_EAP_METHOD.TLS, 0));
            Assert.Equal(7, r.Api.WLanGetStatus().profile_count);
        }

        /// <summary>
        /// Each entry breaks one range: profile index 0 or 8 for get, 8 for delete, priority 8 for
        /// either kind of add, names of 65 characters, and disabling scan.
        /// </summary>
        private static readonly Dictionary<string, Action<NurApi>> OutOfRange = new Dictionary<string, Action<NurApi>>
        {
            ["get profile 0"] = a => a.WLanGetProfile(0),
            ["get profile 8"] = a => a.WLanGetProfile(8),
            ["delete profile 8"] = a => a.WLanDelProfile(8),
            ["add priority 8"] = a => a.WLanAddProfile("Office", 2, "secret", 8),
            ["enterprise priority 8"] = a => a.WLanAddEnterpriseProfile("Corp", "k", "u", "a", NurApi.WLAN_EAP_METHOD.TLS, 8),
            ["scan disable"] = a => a.WLanScanEnable(false),
            ["write name of 65"] = a => a.WLanFileWrite(new string('f', 65), 3, Data(3)),
            ["delete name of 65"] = a => a.WLanFileDelete(new string('f', 65)),
        };

        [Theory]
        [InlineData("get profile 0")]
        [InlineData("get profile 8")]
        [InlineData("delete profile 8")]
        [InlineData("add priority 8")]
        [InlineData("enterprise priority 8")]
        [InlineData("scan disable")]
        [InlineData("write name of 65")]
        [InlineData("delete name of 65")]
        public void RefusesOutOfRangeBeforeSending(string call)
        {
            using var r = new Reader();
            int frames = 0;
            // Counts every frame the API hands to the device.
            r.Device.TransportDataWritten += (s, e) => frames++;
            Assert.Throws<NurApiException>(() => OutOfRange[call](r.Api));
            // No frame may be sent, so the range check must happen in the API before any command
            // goes out.
            Assert.Equal(0, frames);
        }
    }
}
