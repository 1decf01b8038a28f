/*
 * Tests tag memory access through the API against a Reader whose Device holds simulated tags.
 * Results are checked either by reading back through the API or by inspecting SimTag fields
 * directly. Each test builds its own Reader in a using statement, so tag state never carries from
 * one test to the next. Failures go through StatusOf, which turns the NurApiException message into
 * the device's status code for comparison with the StandInReader status constants. Most calls
 * select Tags[1] by EPC, while unselected reads in these tests return the first tag's memory.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NurApiDotNet.Commands;
using NurApiDotNet.Exceptions;
using StandIn;
using Xunit;

namespace NurApiDotNet.Tests
{
    /// <summary>
    /// Reading, writing, passwords, locks, kill, permalock and reset to target on the stand-in's tags.
    /// </summary>
    public class TagAccessTests
    {
        /// <summary>
        /// Access password set on tags before the password, lock and permalock calls; its distinct
        /// bytes make the byte order in bank 0 visible.
        /// </summary>
        private const uint PW = 0x11223344;
        /// <summary>
        /// Gen2 bank number of USER memory (0 reserved, 1 EPC, 2 TID, 3 USER); SimTag.CanWrite
        /// checks block permalocks only for this bank.
        /// </summary>
        private const byte USER = 3;

        /// <summary>
        /// Runs a call that must throw NurApiException and parses the number after "status " in its
        /// message. The test fails when nothing is thrown and also when the message has no status,
        /// so any returned value is a parsed code.
        /// </summary>
        private static int StatusOf(Action call)
        {
            var e = Assert.ThrowsAny<NurApiException>(call);
            Match m = Regex.Match(e.Message, @"status (\d+)");
            Assert.True(m.Success, e.Message);
            return int.Parse(m.Groups[1].Value);
        }

        [Fact]
        public void Read_ReturnsMemoryOfTheSelectedTag()
        {
            using var r = new Reader();
            SimTag t = r.Device.Tags[1];
            // The last argument is a byte count: 12 bytes cover this tag's whole TID bank, so the
            // result must equal Banks[2] byte for byte.
            Assert.Equal(t.Banks[2], r.Api.ReadTagByEPC(0, false, t.Epc, 2, 0, 12));
            // 95 bits tell the second tag from the first; an odd byte count drops the last byte.
            Assert.Equal(t.Epc[..11], r.Api.ReadSingulatedTag(0, false, 1, 32, 95, t.Epc, 1, 2, 11));
            // Without a selection the reply comes from Tags[0], not from the tag selected above.
            Assert.Equal(r.Device.Tags[0].Banks[2], r.Api.ReadTag(0, false, 2, 0, 12));
        }

        [Fact]
        public void Write_ChangesUserMemoryAndEpc()
        {
            using var r = new Reader();
            SimTag t = r.Device.Tags[1];
            // Writes two words at USER word 4; the readback at word 4 with byte count 4 must
            // return exactly them.
            r.Api.WriteTagByEPC(0, false, t.Epc, USER, 4, new byte[] { 1, 2, 3, 4 });
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, r.Api.ReadTagByEPC(0, false, t.Epc, USER, 4, 4));

            // Both EPCs are passed as hex strings. The new 5-byte EPC is padded to whole words, so
            // 5 bytes become 3 words, and the tag's EPC becomes 6 bytes ending in 0.
            r.Api.WriteEPCByEPC(0, false, NurApi.BinToHexString(t.Epc, ""), "ABCDEF0123");
            Assert.Equal(new byte[] { 0xAB, 0xCD, 0xEF, 0x01, 0x23, 0 }, t.Epc);
        }

        [Fact]
        public void BlockWriteAndErase()
        {
            using var r = new Reader();
            SimTag t = r.Device.Tags[1];
            // Eight bytes written from word 0 in blocks of 2 words fill USER words 0 to 3 with
            // 1..8.
            r.Api.BlockWriteByEPC(0, false, t.Epc, USER, 0, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 2);
            // Erasing 2 words from word 1 zeroes bytes 2 to 5 and keeps words 0 and 3, giving
            // 1,2,0,0,0,0,7,8 on readback.
            r.Api.EraseTagByEPC(0, false, t.Epc, USER, 1, 2);
            Assert.Equal(new byte[] { 1, 2, 0, 0, 0, 0, 7, 8 }, r.Api.ReadTagByEPC(0, false, t.Epc, USER, 0, 8));
        }

        [Fact]
        public void CustomWriteAndRead_UseTheGen2Opcodes()
        {
            using var r = new Reader();
            SimTag t = r.Device.Tags[1];
            // 0xC3 and 0xC2 are the Gen2 Write and Read opcodes, sent with an 8-bit command
            // length, so the custom forms must round-trip the same four bytes.
            r.Api.CustomWriteTagByEPC(0xC3, 8, USER, 2, 0, false, t.Epc, 2, new byte[] { 9, 8, 7, 6 });
            Assert.Equal(new byte[] { 9, 8, 7, 6 }, r.Api.CustomReadTagByEPC(0xC2, 8, USER, 2, 0, false, t.Epc, 2, 4));
            // An opcode the tag does not know.
            Assert.Equal(StandInReader.STATUS_TAG_ERROR, StatusOf(() => r.Api.CustomReadTag(0xE0, 8, USER, 2, 0, false, 0, 4)));
        }

        [Fact]
        public void Passwords_ReadBackAsWritten_StoredMsbFirst()
        {
            using var r = new Reader();
            SimTag t = r.Device.Tags[1];
            // No password is set yet, so the first change goes with password 0 in the open state.
            // The kill password is then written with PW in the secured state.
            r.Api.SetAccessPasswordByEPC(0, false, t.Epc, PW);
            r.Api.SetKillPasswordByEPC(PW, true, t.Epc, 0xA1B2C3D4);
            // Bank 0 holds the kill password in words 0-1 and the access password in words 2-3,
            // each most significant byte first, as read by SimTag.KillPassword and AccessPassword.
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4, 0x11, 0x22, 0x33, 0x44 }, t.Banks[0]);
            Assert.Equal(PW, r.Api.GetAccessPasswordByEPC(PW, true, t.Epc));
            Assert.Equal(0xA1B2C3D4u, r.Api.GetKillPasswordByEPC(PW, true, t.Epc));
        }

        [Fact]
        public void LockAndKill()
        {
            using var r = new Reader();
            SimTag t = r.Device.Tags[1];
            r.Api.SetAccessPasswordByEPC(0, false, t.Epc, PW);
            r.Api.SetKillPasswordByEPC(PW, true, t.Epc, 0x55AA55AA);
            // Secured sets the password lock on both password areas without the permanent bit.
            // SimTag.CanRead therefore refuses bank 0 in the open state but allows it once the tag
            // is accessed with PW.
            r.Api.SetLockByEPC(PW, t.Epc, (uint)(LockMemoryMask.KillPwdMem | LockMemoryMask.AccessPwdMem), (uint)LockAction.Secured);
            // Read-locked passwords: refused in the open state, readable with the password.
            Assert.Equal(StandInReader.STATUS_TAG_ERROR, StatusOf(() => r.Api.GetKillPasswordByEPC(0, false, t.Epc)));
            Assert.Equal(0x55AA55AAu, r.Api.GetKillPasswordByEPC(PW, true, t.Epc));

            // Kill uses the kill password set above. Afterwards the tag no longer answers, so a
            // selected read reports STATUS_NO_TAG rather than a tag error.
            r.Api.KillTagByEPC(0x55AA55AA, t.Epc);
            Assert.True(t.Killed);
            Assert.Equal(StandInReader.STATUS_NO_TAG, StatusOf(() => r.Api.ReadTagByEPC(0, false, t.Epc, 2, 0, 4)));
        }

        [Fact]
        public void Permalock_LocksUserBlocksForGood()
        {
            using var r = new Reader();
            SimTag t = r.Device.Tags[1];
            // Mask 0x4000 marks the second block of a range starting at block 0. With one word per
            // permalock block, USER word 1 is locked and word 0 is not.
            r.Api.BlockPermalockByEPC(0, false, t.Epc, USER, 0, 1, new ushort[] { 0x4000 });
            // Reading two mask words from block 0 returns the mask just set, followed by 0 for
            // blocks 16 to 31.
            Assert.Equal(new ushort[] { 0x4000, 0 }, r.Api.ReadPermalockByEPC(0, false, t.Epc, USER, 0, 2));
            // The write to word 1 is refused with a tag error, while the next write to word 0 goes
            // through.
            Assert.Equal(StandInReader.STATUS_TAG_ERROR, StatusOf(() => r.Api.WriteTagByEPC(0, false, t.Epc, USER, 1, new byte[] { 1, 1 })));
            r.Api.WriteTagByEPC(0, false, t.Epc, USER, 0, new byte[] { 1, 1 });
            // Another tag keeps its blocks open.
            Assert.Equal(new ushort[] { 0 }, r.Api.ReadPermalock(0, false, USER, 0, 1));
        }

        [Fact]
        public void ResetToTarget_SetsTheSessionFlagOfLiveTags()
        {
            using var r = new Reader();
            // A killed tag must keep its flag; only live tags take the new target.
            r.Device.Tags[2].Killed = true;
            // Session 2, target B (false): tags 0 and 1 move to B, the killed tag 2 stays A, and
            // session 1 of tag 0 is left at A.
            r.Api.ResetToTarget(2, false);
            Assert.Equal(new[] { InventoryTarget.B, InventoryTarget.B, InventoryTarget.A },
                r.Device.Tags.ConvertAll(t => t.Inventoried[2]).ToArray());
            Assert.Equal(InventoryTarget.A, r.Device.Tags[0].Inventoried[1]);
            // Passing true sets session 2 back to A.
            r.Api.ResetToTarget(2, true);
            Assert.Equal(InventoryTarget.A, r.Device.Tags[0].Inventoried[2]);
        }

        [Fact]
        public void TagForms_SelectByTheTagsEpc()
        {
            using var r = new Reader();
            SimTag t = r.Device.Tags[2];
            // A Tag with its epc set selects that tag for each method called on it, so no EPC
            // argument is passed below.
            var tag = new NurApi.Tag(r.Api) { epc = t.Epc };
            // Writes with a block size of 1 word. Erasing 1 word at word 0 then clears only bytes
            // 0-1 and leaves 3,4.
            tag.BlockWrite(USER, 0, new byte[] { 1, 2, 3, 4 }, 1);
            tag.BlockErase(USER, 0, 1);
            Assert.Equal(new byte[] { 0, 0, 3, 4 }, tag.ReadTag(0, false, USER, 0, 4));
            // After the access password is set in the open state, the following calls run secured
            // with PW.
            tag.SetAccessPassword(0, false, PW);
            // The range starts at block 1, and 0x8000 marks the first block of the range, so only
            // block 1 is permalocked and read back.
            tag.BlockPermalock(PW, true, USER, 1, 1, new ushort[] { 0x8000 });
            Assert.Equal(new ushort[] { 0x8000 }, tag.ReadPermalock(PW, true, USER, 1, 1));
            // Writing a 2-byte EPC replaces the tag's whole EPC array, shortening it.
            tag.WriteEPC(PW, true, new byte[] { 0xE2, 0x01 });
            Assert.Equal(new byte[] { 0xE2, 0x01 }, t.Epc);
        }

        [Fact]
        public void Write_AtBufferPosition_WritesThatSlice()
        {
            using var r = new Reader();
            SimTag t = r.Device.Tags[0];
            // The last two arguments are a buffer offset and a length. Bytes 2-5 (1,2,3,4) are
            // written; the 9s on either side are not.
            r.Api.WriteTagByEPC(0, false, t.Epc, USER, 0, new byte[] { 9, 9, 1, 2, 3, 4, 9 }, 2, 4);
            // Reading 6 bytes shows words 0-1 written and word 2 still 0, so the trailing 9 never
            // reached the tag.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 0 }, r.Api.ReadTagByEPC(0, false, t.Epc, USER, 0, 6));
        }

        [Theory]
        [InlineData("read")]
        [InlineData("write")]
        [InlineData("lock")]
        [InlineData("kill")]
        public void WrongPassword_IsRefused(string call)
        {
            using var r = new Reader();
            SimTag t = r.Device.Tags[1];
            byte[] epc = t.Epc;
            // Both passwords are set with 0 in the open state, the kill password before any access
            // password exists.
            r.Api.SetKillPasswordByEPC(0, false, epc, PW);
            r.Api.SetAccessPasswordByEPC(0, false, epc, PW);
            Action a = call switch
            {
                "read" => () => r.Api.ReadTagByEPC(PW + 1, true, epc, USER, 0, 2),
                "write" => () => r.Api.WriteTagByEPC(PW + 1, true, epc, USER, 0, new byte[2]),
                "lock" => () => r.Api.SetLockByEPC(PW + 1, epc, (uint)LockMemoryMask.EPC, (uint)LockAction.Secured),
                _ => () => r.Api.KillTagByEPC(PW + 1, epc),
            };
            // Each operation given PW+1 must fail with the wrong-password status, and in every
            // case, including kill, the tag must stay alive.
            Assert.Equal(StandInReader.STATUS_WRONG_PASSWORD, StatusOf(a));
            Assert.False(t.Killed);
        }

        [Theory]
        [InlineData(LockAction.Secured, false, false)]
        [InlineData(LockAction.Secured, true, true)]
        public void LockedArea_RefusesWhatItsActionForbids(LockAction action, bool withPassword, bool writable)
        {
            using var r = new Reader();
            byte[] epc = r.Device.Tags[1].Epc;
            r.Api.SetAccessPasswordByEPC(0, false, epc, PW);
            // Password-locks USER memory. Per SimTag.CanWrite, a write then succeeds only in the
            // secured state reached with PW.
            r.Api.SetLockByEPC(PW, epc, (uint)LockMemoryMask.UserMem, (uint)action);
            byte[] data = { 1, 2, 3, 4 };
            Action write = () => r.Api.WriteTagByEPC(withPassword ? PW : 0, withPassword, epc, USER, 0, data);
            if (writable)
                write();
            else
                Assert.Equal(StandInReader.STATUS_TAG_ERROR, StatusOf(write));
            // The readback uses no password because USER memory has no read lock. It shows the
            // data when the write went through and four zero bytes when it was refused.
            Assert.Equal(writable ? data : new byte[4], r.Api.ReadTagByEPC(0, false, epc, USER, 0, 4));
        }

        [Fact]
        public void UseBlockWrite_SendsPlainWritesAsBlockWrite()
        {
            using var r = new Reader();
            SimTag t = r.Device.Tags[1];
            var sent = new List<int>();
            // Byte 5 of each frame the device receives is recorded as its command code.
            r.Device.TransportDataWritten += (s, e) => sent.Add(e.buffer[5]);
            // With UseBlockWrite set, both the selected and the unselected plain write must go out
            // as one block-write frame each.
            r.Api.UseBlockWrite = true;
            r.Api.WriteTagByEPC(0, false, t.Epc, USER, 0, new byte[] { 5, 6 });
            r.Api.WriteTag(0, false, USER, 1, new byte[] { 7, 8 });
            Assert.Equal(new[] { NurCmdBlockWrite.CMD, NurCmdBlockWrite.CMD }, sent);
            Assert.Equal(new byte[] { 5, 6 }, r.Api.ReadTagByEPC(0, false, t.Epc, USER, 0, 2));
            Assert.Equal(new byte[] { 7, 8 }, r.Api.ReadTag(0, false, USER, 1, 2));
        }
    }
}
