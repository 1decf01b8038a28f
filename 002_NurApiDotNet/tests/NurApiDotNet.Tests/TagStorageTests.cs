/*
 * Tests NurApi.Tag and NurApi.TagStorage, with a device used only for the antenna test. Tags are
 * keyed by EPC content, and an add of a known EPC updates the stored tag in place. Removal must
 * keep indexes and lookups consistent. T and Storage build tags and filled storages from hex EPCs.
 */
using System.Linq;
using Xunit;

namespace NurApiDotNet.Tests
{
    /// <summary>
    /// Job 16: Tag and TagStorage.
    /// </summary>
    public class TagStorageTests
    {
        /// <summary>
        /// Builds a tag from a hex EPC with an optional RSSI; the equality tests rely on RSSI not
        /// counting.
        /// </summary>
        static NurApi.Tag T(string hex, sbyte rssi = 0) => new NurApi.Tag { epc = NurApi.HexStringToBin(hex), rssi = rssi };

        static NurApi.TagStorage Storage(params string[] epcs)
        {
            var s = new NurApi.TagStorage();
            foreach (string e in epcs)
                s.AddTag(T(e));
            return s;
        }

        [Fact]
        public void AddTag_KnownEpcUpdatesStoredTag()
        {
            var s = new NurApi.TagStorage();
            var caller = T("A1B2", -70);
            // A new EPC returns true and stores a separate object, so later changes go to stored,
            // not to the caller's tag.
            Assert.True(s.AddTag(caller, out var stored));
            Assert.NotSame(caller, stored);
            stored.UserData = "mine";
            // A second add of the same EPC returns false and updates the stored tag. Its RSSI
            // takes the new -40, UpdateCount reaches 2, and UserData survives.
            Assert.False(s.AddTag(T("A1B2", -40), out var again));
            Assert.Same(stored, again);
            Assert.Equal(-40, stored.rssi);
            Assert.Equal(2, stored.UpdateCount);
            Assert.Equal("mine", stored.UserData);
            Assert.Equal(1, s.Count);
        }

        [Fact]
        public void AddOrUpdateTag_FindsEpcByContent()
        {
            var s = new NurApi.TagStorage();
            var data = new NurApi.TagDataEx { epc = new byte[] { 1, 2, 3, 4 }, epcLen = 4, rssi = -55 };
            Assert.True(s.AddOrUpdateTag(null, data, out var stored));
            // A fresh array with the same bytes must still match, so lookup compares content, not
            // references.
            data.epc = new byte[] { 1, 2, 3, 4 };
            data.rssi = -45;
            Assert.False(s.AddOrUpdateTag(null, data, out var again));
            Assert.Same(stored, again);
            Assert.Equal(-45, stored.rssi);
        }

        [Fact]
        public void Remove_ReindexesLaterTags()
        {
            var s = Storage("01", "02", "03", "04");
            // Removing 02 from 01..04 shifts the later tags down: 03 to index 1 and 04 to index 2.
            Assert.True(s.Remove(NurApi.HexStringToBin("02")));
            Assert.Equal(1, s.IndexOf("03"));
            Assert.Equal(2, s.IndexOf(NurApi.HexStringToBin("04")));
            Assert.True(s.Remove(0));
            Assert.Equal("03", s[0].GetEpcString());
            Assert.Equal(0, s.IndexOf("03"));
            // Removing an absent EPC, an index past the end or a null EPC returns false without
            // throwing.
            Assert.False(s.Remove("02"));
            Assert.False(s.Remove(5));
            Assert.False(s.Remove((byte[])null));
            Assert.Equal(-1, s.IndexOf("01"));
            Assert.Equal(new[] { "03", "04" }, s.Select(t => t.GetEpcString()));
        }

        [Fact]
        public void GetTagAndHasTag_ByBytesAndHex()
        {
            var s = Storage("A1B2C3");
            Assert.Equal("A1B2C3", s.GetTag(new byte[] { 0xA1, 0xB2, 0xC3 }).GetEpcString());
            // Hex lookups ignore letter case. A prefix such as A1B2 or a single byte does not
            // match.
            Assert.True(s.HasTag("a1b2c3"));
            Assert.True(s.HasTag(T("A1B2C3")));
            Assert.False(s.HasTag("A1B2"));
            Assert.Null(s.GetTag("A1B2C4"));
            Assert.False(s.TryGetTag(new byte[] { 0xA1 }, out _));
        }

        [Fact]
        public void Copy_CountsOnlyNewTags_AndEnumerationSurvivesAdds()
        {
            var s = Storage("01", "02");
            // Of 02 and 03 only 03 is new, so Copy returns 1 and the count goes from 2 to 3.
            Assert.Equal(1, s.Copy(Storage("02", "03")));
            Assert.Equal(3, s.Count);
            // Adding while enumerating does not throw, and the loop visits only the three tags
            // present when it began. Three adds give 6 tags rather than an endless loop.
            foreach (var t in s)
                s.AddTag(T(t.GetEpcString() + "FF"));
            Assert.Equal(6, s.Count);
        }

        [Fact]
        public void AddedAndUpdatedTags_FollowTheAdds()
        {
            var s = Storage("01", "02");
            Assert.Equal(2, s.GetAddedTags().Count);
            Assert.Empty(s.GetUpdatedTags());
            // Re-adding 01 makes it the single updated tag. 03 joins the added list, which still
            // holds 01 and 02.
            s.AddTag(T("01", -30));
            s.AddTag(T("03"));
            Assert.Single(s.GetUpdatedTags());
            Assert.Equal(3, s.GetAddedTags().Count);
            // Clear empties the tags, the added list and the EPC lookup, and the added count
            // restarts with the next add.
            s.Clear();
            Assert.Equal(0, s.Count);
            Assert.Empty(s.GetAddedTags());
            Assert.Null(s.GetTag("01"));
            s.AddTag(T("04"));
            Assert.Single(s.GetAddedTags());
        }

        [Fact]
        public void TagEquality_HashAndHex_FollowEpc()
        {
            var a = T("0A0B0C");
            var b = T("0A0B0C", -20);
            var c = T("0A0B0D");
            // Equality and hash follow the EPC alone, so a and b match despite their different
            // RSSI.
            Assert.True(a == b);
            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.True(a != c);
            Assert.False(a == null);
            Assert.Equal("0A0B0C", a.ToString());
            Assert.Equal("", a.GetDataString());
            // Equality reads the current epc, so after it changes, a equals c.
            a.epc = NurApi.HexStringToBin("0A0B0D");
            Assert.True(a == c);
            Assert.Equal("0A0B0D", a.GetEpcString());
        }

        [Theory]
        [InlineData(1, "Auxiliary")]
        [InlineData(7, "Antenna #7")]
        public void PhysicalAntenna_ComesFromReaderAntennaMap(int antennaId, string name)
        {
            using var r = new Reader();
            r.Device.Tags[0].AntennaId = (byte)antennaId;
            new Commands.NurCmdInventory().Execute(r.Api);
            // FetchTags(true) fills the storage from the inventory just run; the tag is then
            // looked up by its hex EPC.
            var tag = r.Api.FetchTags(true).GetTag("300833B2DDD9014000000001");
            Assert.Equal(name, tag.PhysicalAntenna);
            // PhysicalAntenna is looked up in the device's antenna map on each read, so renaming
            // the entry changes a tag that was already fetched.
            r.Device.AntennaMap[antennaId] = "Renamed";
            Assert.Equal("Renamed", tag.PhysicalAntenna);
        }
    }
}
