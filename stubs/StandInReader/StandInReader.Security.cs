// Stand-in reader (not part of the product): Gen2 version 2 (untraceable, authenticate / TAM,
// read buffer), custom exchange, NXP read protect / EAS / EAS alarm (single and stream) and
// Monza QT commands, run on the simulated tags' security state.
using System.Collections.Generic;
using NurApiDotNet;
using NurApiDotNet.Commands;

namespace StandIn
{
    public partial class StandInReader
    {
        // Period of the EAS alarm stream's checks, in milliseconds.
        private const int NXP_ALARM_PERIOD_MS = 50;

        private void RegisterSecurity()
        {
            mHandlers[NurCmdGen2V2.CMD] = Gen2V2;
            mHandlers[NurCmdCustomExchange.CMD] = CustomExchange;
            mHandlers[NurCmdNxpReadProtect.CMD] = r => NxpFlag(r, false, (t, on) => t.ReadProtected = on);
            mHandlers[NurCmdNxpEas.CMD] = r => NxpFlag(r, true, (t, on) => t.Eas = on);
            mHandlers[NurCmdNxpEasAlarm.CMD] = r => AnyEasTag() ? Answer.Ok(new byte[0]) : Answer.Error(STATUS_NO_TAG);
            mHandlers[NurCmdNxpEasAlarm.CMD_STREAM] = r =>
            {
                if (r.Byte() != 0)
                    StartStream("nxpalarm", NXP_ALARM_PERIOD_MS, () =>
                    {
                        if (AnyEasTag())
                            Notify((int)CMD_NOTIFY.NUR_NOTIFY_NXPALARM, new byte[] { 1 });
                    });
                else
                    StopStream("nxpalarm");
                return Answer.Ok(new byte[0]);
            };
            mHandlers[NurCmdMz4Qt.CMD] = MonzaQt;
        }

        private bool AnyEasTag()
        {
            foreach (SimTag t in Tags)
                if (!t.Killed && t.Eas)
                    return true;
            return false;
        }

        /// <summary>
        /// Gen2 version 2: flags, password, selection, sub-command, its flags and size, then its
        /// parameters; the first selected tag answers.
        /// </summary>
        private Answer Gen2V2(Request r)
        {
            int flags = r.Byte();
            uint passwd = r.Dword();
            List<SimTag> tags = ReadSelection(r, flags);
            int subCmd = r.Word();
            r.Word(); // receive attenuation / re-select: no effect on simulated tags
            int size = r.Word();
            if (size != r.Remaining)
                return Answer.Error(STATUS_INVALID_LENGTH);
            if (tags.Count == 0)
                return Answer.Error(STATUS_NO_TAG);
            SimTag t = tags[0];
            if (!Admits(t, flags, passwd))
                return Answer.Error(STATUS_WRONG_PASSWORD);

            switch (subCmd)
            {
                case NurCmdGen2V2.SUBCMD_UNTRACEABLE:
                {
                    bool setU = r.Byte() != 0;
                    bool hideEpc = r.Byte() != 0;
                    int epcWordLen = r.Byte();
                    int tidPolicy = r.Byte();
                    bool hideUser = r.Byte() != 0;
                    int rangePolicy = r.Byte();
                    if (!t.Untraceable(setU, hideEpc, epcWordLen, tidPolicy, hideUser, rangePolicy))
                        return Answer.Error(STATUS_INVALID_PARAMETER);
                    return Answer.Ok(new Packet().Word(0));
                }
                case NurCmdGen2V2.SUBCMD_AUTHENTICATE:
                {
                    int csi = r.Byte();
                    int rxLength = r.Word();
                    r.Word(); // reply timeout
                    r.Word(); // pre-transmit wait
                    int msgBits = r.Word();
                    byte[] msg = r.Bytes(NurApi.BitLenToByteLen(msgBits));
                    int tagError;
                    byte[] reply = t.Authenticate(csi, msg, msgBits, out tagError);
                    // Status, reply type (0 reply, 2 tag error), tag handle, then bit length and
                    // reply, or the error code.
                    Packet p = new Packet().Word(0);
                    if (reply == null)
                        return Answer.Ok(p.Byte(2).Word(t.NewHandle()).Word(tagError).Byte(tagError));
                    int bits = reply.Length * 8;
                    // The reader receives no more than the bits it was told to expect.
                    if (rxLength > 0 && rxLength < bits)
                        bits = rxLength;
                    return Answer.Ok(p.Byte(0).Word(t.NewHandle()).Word(bits).Bytes(SimTag.CopyBits(reply, 0, bits)));
                }
                case NurCmdGen2V2.SUBCMD_READBUFFER:
                {
                    int bitAddress = r.Word();
                    int bitCount = r.Word();
                    r.Word(); // reply timeout
                    if (!t.UserReadable((flags & ACCESS_SECURED_FLAG) != 0))
                        return Answer.Error(STATUS_TAG_ERROR);
                    byte[] bits = t.ReadUserBits(bitAddress, bitCount);
                    if (bits == null)
                        return Answer.Error(STATUS_TAG_ERROR);
                    return Answer.Ok(new Packet().Word(0).Word(bitCount).Bytes(bits));
                }
                default:
                    return Answer.Error(STATUS_INVALID_PARAMETER);
            }
        }

        /// <summary>
        /// Custom exchange: flags, password, selection, TX and RX lengths, RX timeout, exchange
        /// flags, TX bits. The first selected tag replies with the bits sent, repeated to the RX
        /// length (to the TX length when the RX length is unknown); nothing when TX only. Cover
        /// coding, handle and CRC options change the air traffic, not the bits exchanged.
        /// </summary>
        private Answer CustomExchange(Request r)
        {
            int flags = r.Byte();
            uint passwd = r.Dword();
            List<SimTag> tags = ReadSelection(r, flags);
            int txLen = r.Word();
            int rxLen = r.Word();
            r.Dword(); // reply timeout
            int cxFlags = r.Word();
            if (txLen < 1 || txLen > NurCmdCustomExchange.MAX_BITS || rxLen > NurCmdCustomExchange.MAX_BITS)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            byte[] tx = r.Bytes(NurApi.BitLenToByteLen(txLen));
            if (r.Remaining != 0)
                return Answer.Error(STATUS_INVALID_LENGTH);
            if (tags.Count == 0)
                return Answer.Error(STATUS_NO_TAG);
            SimTag t = tags[0];
            if (!Admits(t, flags, passwd))
                return Answer.Error(STATUS_WRONG_PASSWORD);

            if ((cxFlags & NurCmdCustomExchange.CXF_TXONLY) != 0)
                return Answer.Ok(new Packet().Word(0));
            int replyBits = ((cxFlags & NurCmdCustomExchange.CXF_RXLENUNKNOWN) != 0) ? txLen : rxLen;
            if (replyBits == 0)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            return Answer.Ok(new Packet().Word(replyBits).Bytes(t.Exchange(tx, txLen, replyBits)));
        }

        /// <summary>
        /// NXP read protect / EAS: flags, password, selection, set (1) or reset (0). Read protect
        /// goes to the first selected tag; EAS to every selected tag the password admits.
        /// </summary>
        private Answer NxpFlag(Request r, bool multi, System.Action<SimTag, bool> apply)
        {
            int flags = r.Byte();
            uint passwd = r.Dword();
            List<SimTag> tags = ReadSelection(r, flags);
            bool on = r.Byte() != 0;
            if (tags.Count == 0)
                return Answer.Error(STATUS_NO_TAG);
            if (!multi)
                tags = tags.GetRange(0, 1);
            int done = 0;
            foreach (SimTag t in tags)
            {
                if (Admits(t, flags, passwd))
                {
                    apply(t, on);
                    done++;
                }
            }
            return (done > 0) ? Answer.Ok(new byte[0]) : Answer.Error(STATUS_WRONG_PASSWORD);
        }

        /// <summary>
        /// Monza QT: flags, password, selection, control (0x02 write, 0x01 always), reserved, and
        /// for a write the flag word (0x8000 reduced range, 0x4000 public memory). A read answers
        /// the two flags as bytes.
        /// </summary>
        private Answer MonzaQt(Request r)
        {
            int flags = r.Byte();
            uint passwd = r.Dword();
            List<SimTag> tags = ReadSelection(r, flags);
            bool write = (r.Byte() & 0x02) != 0;
            r.Byte(); // reserved
            int qtFlags = write ? r.Word() : 0;
            if (tags.Count == 0)
                return Answer.Error(STATUS_NO_TAG);
            SimTag t = tags[0];
            if (!Admits(t, flags, passwd))
                return Answer.Error(STATUS_WRONG_PASSWORD);
            if (!write)
                return Answer.Ok(new Packet().Byte(t.QtReduce ? 1 : 0).Byte(t.QtPublicMemory ? 1 : 0));
            t.QtReduce = (qtFlags & 0x8000) != 0;
            t.QtPublicMemory = (qtFlags & 0x4000) != 0;
            return Answer.Ok(new byte[0]);
        }
    }
}
