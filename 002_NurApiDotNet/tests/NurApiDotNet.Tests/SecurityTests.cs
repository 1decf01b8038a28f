using System;
using System.Linq;
using System.Threading;
using NurApiDotNet.Exceptions;
using Xunit;

namespace NurApiDotNet.Tests
{
    /// <summary>
    /// Custom exchange, Gen2 version 2 and TAM, NXP and Monza QT commands (jobs 12 to 14, and the
    /// NXP alarm stream of job 5), and the rules they rest on.
    /// </summary>
    public class SecurityTests
    {
        private static readonly byte[] Tx = { 0xAB, 0xC0 }; // 12 bits: ABC

        private static NurApi.Tag TagOf(Reader r, int i)
        {
            return new NurApi.Tag(r.Api) { epc = r.Device.Tags[i].Epc };
        }

        [Fact]
        public void CustomExchangeInEachFormGetsTheTagsReply()
        {
            using var r = new Reader();
            byte[] epc = r.Device.Tags[1].Epc;
            var p = new NurApi.CustomExchangeParams { txLen = 12, rxLenUnknown = 1 };
            Tx.CopyTo(p.bitBuffer, 0);

            var replies = new[]
            {
                r.Api.CustomExchange(0, false, p),
                r.Api.CustomExchangeByEPC(0, true, epc, p),
                r.Api.CustomExchangeSingulated(0, true, 1, 32, epc.Length * 8, epc, p),
                r.Api.CustomExchange(0, false, 12, 24, 20, false, false, false, false, false, false, false, false, false, Tx),
                r.Api.CustomExchangeByEPC(0, true, epc, 12, 24, 20, false, false, false, false, false, false, false, false, false, Tx),
                r.Api.CustomExchangeSingulated(0, true, 1, 32, epc.Length * 8, epc, 12, 24, 20, false, false, false, false, false, false, false, false, false, Tx),
            };
            Assert.All(replies.Take(3), x => Assert.Equal("12 AB C0", x.bitLength + " " + NurApi.BinToHexString(x.tagBytes, " ")));
            Assert.All(replies.Skip(3), x => Assert.Equal("24 AB CA BC", x.bitLength + " " + NurApi.BinToHexString(x.tagBytes, " ")));
        }

        [Theory]
        [InlineData(0)] // no bits to send
        [InlineData(1)] // no buffer
        [InlineData(2)] // more than 1024 bits
        public void CustomExchangeRefusesBadLengths(int which)
        {
            using var r = new Reader();
            byte[] epc = r.Device.Tags[0].Epc;
            Action call = which switch
            {
                0 => () => r.Api.CustomExchange(0, false, 0, 8, 20, false, false, false, false, false, false, false, false, false, Tx),
                1 => () => r.Api.CustomExchangeByEPC(0, false, epc, 12, 8, 20, false, false, false, false, false, false, false, false, false, null),
                _ => () => r.Api.CustomExchangeSingulated(0, false, 1, 32, 96, epc, 12, 8, 20, false, false, false, false, false, false, false, false, false, new byte[129]),
            };
            Assert.Throws<NurApiInvalidParameterException>(call);
        }

        [Fact]
        public void UntraceableHidesEpcAndUserMemory()
        {
            using var r = new Reader();
            NurApi.Tag tag = TagOf(r, 0);
            byte[] epc = tag.epc;
            tag.Gen2v2Untraceable(0, new NurApi.UntraceableParam { hideEPC = true, epcWordLen = 2, hideUser = true });

            new Commands.NurCmdInventory().Execute(r.Api);
            var shown = r.Api.FetchTags(false).Cast<NurApi.Tag>().Select(t => t.epc).ToList();
            Assert.Contains(shown, e => e.SequenceEqual(epc.Take(4)));
            Assert.DoesNotContain(shown, e => e.SequenceEqual(epc));
            Assert.Throws<NurApiException>(() => tag.Gen2v2ReadBuffer(false, 0, 0, 16));
            Assert.Equal(16, tag.Gen2v2ReadBuffer(true, 0, 0, 16).bitLength);
        }

        [Fact]
        public void AuthenticateAnswersTheChallengeEncrypted()
        {
            using var r = new Reader();
            byte[] challenge = Enumerable.Range(0, 12).Select(i => (byte)(i * 7)).ToArray();
            challenge[0] = challenge[1] = 0;
            var param = new NurApi.AuthenticateParam { rxLength = 128 };
            param.SetMessage(96, challenge);

            NurApi.AuthenticateResp resp = TagOf(r, 2).Gen2v2Authenticate(param);
            Assert.Equal((0, 128), (resp.status, resp.bitLength));
            byte[] plain = Decrypt(r.Device.Tags[2].AesKey, resp.reply);
            Assert.Equal(new byte[] { 0x96, 0xC5 }, plain.Take(2));
            Assert.Equal(challenge.Skip(2), plain.Skip(6));

            param.csi = 1; // a suite the tag does not have: a tag error, not an exception
            resp = TagOf(r, 2).Gen2v2Authenticate(param);
            Assert.Equal((2, 1), (resp.status, resp.tagError));
        }

        [Fact]
        public void ReadBufferReadsUserMemoryBits()
        {
            using var r = new Reader();
            r.Device.Tags[1].Banks[3][1] = 0x5A;
            r.Device.Tags[1].Banks[3][2] = 0xF0;
            NurApi.V2ReadBufferResp resp = TagOf(r, 1).Gen2v2ReadBuffer(false, 0, 12, 10);
            Assert.Equal(10, resp.bitLength);
            Assert.Equal(new byte[] { 0xAF, 0x00 }, resp.buffer);
        }

        [Theory]
        [InlineData(0, true)]  // plain: the first tag answers
        [InlineData(1, true)]  // by EPC
        [InlineData(2, true)]  // singulated by TID
        [InlineData(1, false)] // another tag's key
        [InlineData(3, true)]  // no tag with that EPC: false, not an exception
        public void Tam1VerifiesOnlyWithTheTagsKey(int form, bool ownKey)
        {
            using var r = new Reader();
            var tag = r.Device.Tags[form % 3];
            byte[] key = (ownKey ? tag : r.Device.Tags[(form + 1) % 3]).AesKey;
            bool ok = form switch
            {
                0 => r.Api.ISO29167_10_TAM1(0, key),
                1 => r.Api.ISO29167_10_TAM1ByEPC(tag.Epc, 0, key),
                2 => r.Api.ISO29167_10_TAM1Singulated(2, 0, 96, tag.Banks[2], 0, key),
                _ => r.Api.ISO29167_10_TAM1ByEPC(new byte[12], 0, key),
            };
            Assert.Equal(ownKey && form < 3, ok);
        }

        [Fact]
        public void Tam2ReturnsTheDecryptedMemoryBlocks()
        {
            using var r = new Reader();
            var tag = r.Device.Tags[1];
            for (int i = 0; i < 64; i++)
                tag.Banks[3][i] = (byte)(i + 1);
            var param = new NurApi.TAM_PARAM { key = tag.AesKey, blockCount = 2, mpi = 2, offset = 1, protMode = 1 };

            NurApi.TAM_RESP resp = r.Api.ISO29167_10_TAM2ByEPC(tag.Epc, param);
            Assert.True(resp.ok);
            Assert.Equal(2u, resp.szBlocks);
            Assert.Equal(tag.Banks[3].Skip(8).Take(16), resp.blockData.Take(16));
        }

        [Fact]
        public void Tam2ReplyOfHalfABlockFails()
        {
            using var r = new Reader();
            var tag = r.Device.Tags[0];
            // One 64-bit block: the reader takes 128 + 64 bits, not a whole number of AES blocks.
            var param = new NurApi.TAM_PARAM { key = tag.AesKey, blockCount = 1, mpi = 2, protMode = 1 };
            NurApi.TAM_RESP resp = r.Api.ISO29167_10_TAM2(param);
            Assert.True(resp.response);
            Assert.False(resp.ok);
        }

        [Fact]
        public void ReadProtectGuardsUserMemoryUntilReset()
        {
            using var r = new Reader();
            NurApi.Tag tag = TagOf(r, 0);
            r.Api.NXPSetReadProtect(0, 1, 32, 96, tag.epc);
            Assert.Throws<NurApiException>(() => tag.Gen2v2ReadBuffer(false, 0, 0, 8));
            r.Api.NXPResetReadProtect(0, 1, 32, 96, tag.epc);
            Assert.Equal(8, tag.Gen2v2ReadBuffer(false, 0, 0, 8).bitLength);
        }

        [Fact]
        public void NxpAlarmFollowsTheEasFlags()
        {
            using var r = new Reader();
            byte[] epc = r.Device.Tags[2].Epc;
            Assert.False(r.Api.NXPAlarm());
            r.Api.NXPSetEAS(0, 1, 32, 96, epc);
            Assert.True(r.Api.NXPAlarm());
            r.Api.NXPResetEAS(0, 1, 32, 96, epc);
            Assert.False(r.Api.NXPAlarm());
        }

        [Fact]
        public void NxpAlarmStreamRaisesEventsUntilStopped()
        {
            using var r = new Reader();
            using var alarmed = new ManualResetEventSlim();
            r.Api.NXPAlarmStreamEvent += (s, e) => { if (e.armed) alarmed.Set(); };
            r.Api.NXPSetEAS(0, 0, 0, 0, null);

            r.Api.NXPStartAlarmStream();
            Assert.True(r.Api.IsNXPAlarmStreamRunning());
            Assert.True(alarmed.Wait(2000));
            r.Api.NXPStopAlarmStream();
            Assert.False(r.Api.IsNXPAlarmStreamRunning());
        }

        [Fact]
        public void Monza4QtFlagsAreWrittenAndReadBack()
        {
            using var r = new Reader();
            byte[] epc = r.Device.Tags[1].Epc;
            bool reduce = false, pubmem = true;
            r.Api.Monza4QTWrite(0, true, false, 1, 32, 96, epc);
            r.Api.Monza4QTRead(0, ref reduce, ref pubmem, 1, 32, 96, epc);
            Assert.Equal((true, false), (reduce, pubmem));

            r.Api.Monza4QTWrite(0, false, true, 1, 32, 96, epc);
            r.Api.Monza4QTRead(0, ref reduce, ref pubmem, 1, 32, 96, epc);
            Assert.Equal((false, true), (reduce, pubmem));
        }

        private static byte[] Decrypt(byte[] key, byte[] block)
        {
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = key;
            return aes.DecryptEcb(block, System.Security.Cryptography.PaddingMode.None);
        }
    }
}
