using System;
using System.Collections.Concurrent;
using System.Text;
using NurApiDotNet.Commands;
using NurApiDotNet.Exceptions;
using Xunit;

namespace NurApiDotNet.Tests
{
    /// <summary>
    /// Jobs 4, 5 and 6: inventories, the tag buffer, streams, scan single and trace tag.
    /// </summary>
    public class InventoryTests
    {
        const string Epc1 = "300833B2DDD9014000000001";
        const string Epc2 = "300833B2DDD9014000000002";
        const string Epc3 = "E20000172211018918305A3C";

        static byte[] Bin(string hex) => NurApi.HexStringToBin(hex);

        static NurApi.InventoryExParams ExParams(int selState, int target) =>
            new NurApi.InventoryExParams { Q = 2, session = 0, rounds = 1, inventorySelState = selState, inventoryTarget = target };

        [Fact]
        public void Inventory_CountsLiveTags()
        {
            using var r = new Reader();
            r.Device.Tags[0].Killed = true;
            var resp = new NurCmdInventory(2, 0, 3).Execute(r.Api);
            Assert.Equal(2, resp.numTagsFound);
            Assert.Equal(2, resp.numTagsMem);
            Assert.Equal(3, resp.roundsDone);
            Assert.Equal(2, resp.Q);
        }

        [Theory]
        [InlineData("300833B2", 32, false, false, 2)]
        [InlineData("300833B2", 32, true, false, 1)]
        [InlineData("300833B2", 32, false, true, 2)]
        public void InventorySelect_PicksByMask(string mask, int bits, bool invert, bool extended, int found)
        {
            using var r = new Reader();
            var resp = new NurCmdInventorySelect(1, 2, 0, invert, extended, 1, 32, bits, Bin(mask)).Execute(r.Api);
            Assert.Equal(found, resp.numTagsFound);
        }

        [Fact]
        public void InventorySelectByEPC_BuffersOnlyThatTag()
        {
            using var r = new Reader();
            var resp = r.Api.InventorySelectByEPC(1, 1, 0, false, Bin(Epc3));
            Assert.Equal(1, resp.numTagsMem);
            Assert.Equal(Epc3, Assert.Single(r.Api.FetchTags(true)).GetEpcString());
        }

        // SL filter (target 4, action 0) on the EPC prefix of tags 1 and 2; the inventory takes
        // the tags with SL set.
        [Fact]
        public void InventoryEx_FiltersSelect()
        {
            using var r = new Reader();
            var filter = new NurApi.InventoryExFilter(false, 4, 0, 1, 32, 32, Bin("300833B2"));
            var resp = new NurCmdInventoryEx(ExParams(3, 0), filter, false).Execute(r.Api);
            Assert.Equal(2, resp.numTagsFound);
        }

        [Fact]
        public void FetchTags_FillsStorageWithMetadata()
        {
            using var r = new Reader();
            r.Device.Tags[1].Rssi = -40;
            r.Device.Tags[1].AntennaId = 1;
            new NurCmdInventory(2, 0, 1).Execute(r.Api);
            var tags = r.Api.FetchTags(true);
            Assert.Equal(3, tags.Count);
            var t = tags[Bin(Epc2)];
            Assert.Equal(-40, t.rssi);
            Assert.Equal(83, t.scaledRssi);
            Assert.Equal(1, t.antennaId);
            Assert.Equal(0x3000, t.pc);
            Assert.Same(r.Api, t.hApi);
            Assert.Equal(0, r.Api.FetchTags(false)[Bin(Epc2)].rssi);
        }

        [Fact]
        public void FetchTags_UpdatesKnownEpc()
        {
            using var r = new Reader();
            new NurCmdInventory().Execute(r.Api);
            var first = r.Api.FetchTags(true)[Bin(Epc1)];
            r.Device.Tags[0].Rssi = -62;
            new NurCmdInventory().Execute(r.Api);
            var tags = r.Api.FetchTags(true);
            Assert.Equal(3, tags.Count);
            Assert.Same(first, tags[Bin(Epc1)]);
            Assert.Equal(-62, first.rssi);
            Assert.Equal(2, first.UpdateCount);
        }

        [Fact]
        public void ClearTagsEx_EmptiesReaderBufferAndStorage()
        {
            using var r = new Reader();
            new NurCmdInventory().Execute(r.Api);
            r.Api.FetchTags(true);
            r.Api.ClearTagsEx();
            Assert.Empty(r.Api.GetTagStorage());
            Assert.Equal(0, r.Api.FetchTags(true).Count);
        }

        [Fact]
        public void TagInventory_RefreshesThisTag_OrThrowsWhenAbsent()
        {
            using var r = new Reader();
            var tag = new NurApi.Tag(r.Api) { epc = Bin(Epc3) };
            r.Device.Tags[2].Rssi = -33;
            tag.Inventory();
            Assert.Equal(-33, tag.rssi);
            Assert.Single(r.Api.GetTagStorage());
            r.Device.Tags[2].Killed = true;
            Assert.Throws<NurApiGeneralException>(() => tag.Inventory());
        }

        static NurCmd StreamStart(int kind) => kind switch
        {
            0 => new NurCmdInventoryStream(0, 0, 1),
            1 => new NurCmdInventorySelectStream(1, 0, 0, false, 1, 32, 96, Bin(Epc3)),
            3 => new NurCmdInventorySelectStream(1, 0, 0, false, true, 1, 32, 96, Bin(Epc3)),
            _ => new NurCmdInventoryEx(ExParams(3, 0), new NurApi.InventoryExFilter(false, 4, 0, 1, 32, 32, Bin("300833B2")), true),
        };

        [Theory]
        [InlineData(0, 3)]
        [InlineData(1, 1)]
        [InlineData(2, 2)]
        [InlineData(3, 1)]
        public void Streams_DeliverTheirTagsUntilStopped(int kind, int tags)
        {
            using var r = new Reader();
            var got = new BlockingCollection<NurApi.InventoryStreamData>();
            r.Api.InventoryStreamEvent += (s, e) => got.Add(e);
            StreamStart(kind).Execute(r.Api);
            Assert.True(got.TryTake(out var ev, 2000));
            Assert.Equal(tags, ev.numTagsFound);
            Assert.Equal(tags, r.Api.GetTagStorage().Count);
            (kind == 2 ? new NurCmdInventoryEx() : (NurCmd)new NurCmdInventoryStream(true)).Execute(r.Api);
            while (got.TryTake(out _)) { }
            Assert.False(got.TryTake(out _, 200));
        }

        [Fact]
        public void Stream_StoppedByReader_RerunRestarts()
        {
            using var r = new Reader();
            r.Device.StreamNotificationLimit = 2;
            var got = new BlockingCollection<NurApi.InventoryStreamData>();
            r.Api.InventoryStreamEvent += (s, e) => got.Add(e);
            StreamStart(2).Execute(r.Api);
            Assert.True(got.TryTake(out var ev, 2000));
            Assert.False(ev.stopped);
            Assert.True(got.TryTake(out ev, 2000));
            Assert.True(ev.stopped);
            Assert.False(got.TryTake(out _, 200));
            new NurCmdInventoryEx(true).Execute(r.Api);
            Assert.True(got.TryTake(out ev, 2000));
            Assert.Equal(2, ev.numTagsFound);
            new NurCmdInventoryEx().Execute(r.Api);
        }

        [Fact]
        public void TraceContinuous_RaisesTraceTagEventUntilStopped()
        {
            using var r = new Reader();
            var got = new BlockingCollection<NurApi.TraceTagData>();
            r.Api.TraceTagEvent += (s, e) => got.Add(e);
            r.Api.TraceTagByEPC(Bin(Epc3), (int)TraceTagFlag.StartContinuous);
            Assert.True(r.Api.IsTraceRunning());
            Assert.True(got.TryTake(out var t, 2000));
            Assert.Equal(Epc3, t.epcStr);
            r.Api.TraceTagByEPC(Bin(Epc3), (int)TraceTagFlag.StopContinuous);
            Assert.False(r.Api.IsTraceRunning());
            while (got.TryTake(out _)) { }
            Assert.False(got.TryTake(out _, 200));
        }

        [Fact]
        public void AccessoryBarcode_ReachesCaller()
        {
            using var r = new Reader();
            NurEventAccessory got = null;
            r.Api.AccessoryEvent += (s, e) => got = e;
            r.Device.ScanBarcode("4006381333931");
            Assert.Equal(NurApi.AccessoryEventType.Barcode, got.type);
            Assert.Equal(NurApi.AccessorySensorSource.Trigger, got.source);
            Assert.Equal("4006381333931", Encoding.ASCII.GetString(got.dataBuffer));
        }

        [Fact]
        public void ScanSingle_ReturnsStrongestTag()
        {
            using var r = new Reader();
            r.Device.Tags[1].Rssi = -35;
            var d = r.Api.ScanSingle(500);
            Assert.Equal(Bin(Epc2), d.EPC);
            Assert.Equal(-35, d.RSSI);
            Assert.Equal(91, d.ScaledRSSI);
        }

        [Fact]
        public void TraceTag_ReturnsMatchingTag()
        {
            using var r = new Reader();
            r.Device.Tags[2].AntennaId = 1;
            var t = r.Api.TraceTagByEPC(Bin(Epc3), 0);
            Assert.Equal(Epc3, t.epcStr);
            Assert.Equal(-50, t.rssi);
            Assert.Equal(1, t.antennaID);
            // Tag.TraceTag forces NoEPC: the caller knows the EPC already.
            Assert.Equal(0, new NurApi.Tag(r.Api) { epc = Bin(Epc3) }.TraceTag(0).epcLen);
        }
    }
}
