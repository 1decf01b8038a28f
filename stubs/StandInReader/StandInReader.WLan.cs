// Stand-in reader (not part of the product): the WLAN module, reached through NurCmdCustom with
// NUR_CUSTOMCMD_APP1 and the WLAN command id. It keeps the radio and scan state, up to seven
// profiles in slots 1-7 and the files written to it (checked against the CRC the host sends).
using System;
using System.Collections.Generic;
using System.Text;
using NurApiDotNet;
using NurApiDotNet.Commands;
using WLanCmd = NurApiDotNet.NurApi.WLanCommands;

namespace StandIn
{
    public partial class StandInReader
    {
        public const int WLAN_MAX_PROFILES = 7;

        // Data bytes of a full file segment; a segment frame carries them zero padded.
        private const int WLAN_SEGMENT_SIZE = 512;
        private const int WLAN_NAME_MAX = 64;
        private const int WLAN_SEC_ENTERPRISE = 3;
        private const int WLAN_STATUS_SIZE = 194;

        /// <summary>
        /// Files stored in the WLAN module, by name.
        /// </summary>
        public readonly Dictionary<string, byte[]> WLanFiles = new Dictionary<string, byte[]>();

        /// <summary>
        /// When true the next file segment is damaged on its way in (its first data byte flipped),
        /// as by a link fault.
        /// </summary>
        public bool CorruptNextWLanSegment;

        private bool mWLanEnabled;
        private bool mWLanScan;
        private int mWLanLastError;
        private readonly WLanSlot[] mWLanProfiles = new WLanSlot[WLAN_MAX_PROFILES];
        private string mWLanOpenFile;
        private readonly List<byte[]> mWLanSegments = new List<byte[]>();

        private static readonly byte[] WLanMac = { 0x02, 0x53, 0x49, 0x00, 0x00, 0x01 };
        private static readonly byte[] WLanApMac = { 0x02, 0x41, 0x50, 0x00, 0x00, 0x01 };

        private class WLanSlot
        {
            public byte[] Ssid, Key, User, AnonUser;
            public int SecType, Eap, Priority;
        }

        private void RegisterWLan()
        {
            mHandlers[NurCmdCustom.CMD] = r =>
            {
                if (r.Byte() != (int)NurApi.NUR_CUSTOMCMD_CODES.NUR_CUSTOMCMD_APP1
                    || r.Byte() != (int)WLanCmd.FCAPP_CUSTOM_WLAN_CID)
                    return Answer.Error(STATUS_INVALID_COMMAND);
                Answer a = RunWLan((WLanCmd)r.Byte(), r);
                if (a.Status != 0)
                    mWLanLastError = a.Status;
                return a;
            };
        }

        private Answer RunWLan(WLanCmd sub, Request r)
        {
            switch (sub)
            {
                case WLanCmd.FCAPP_CUSTOM_WLAN_ENABLE:
                    return SetWLanFlag(r, ref mWLanEnabled);
                case WLanCmd.FCAPP_CUSTOM_WLAN_SCAN_ENABLE:
                    return SetWLanFlag(r, ref mWLanScan);
                case WLanCmd.FCAPP_CUSTOM_WLAN_STATUS:
                    return WLanStatusAnswer();
                case WLanCmd.FCAPP_CUSTOM_WLAN_LISTPROFILE:
                    return WLanProfileAnswer(r.Byte());
                case WLanCmd.FCAPP_CUSTOM_WLAN_ADDPROFILE:
                {
                    var p = new WLanSlot { Ssid = r.Bytes(32), SecType = r.Byte(), Key = r.Bytes(32) };
                    p.Priority = r.Byte();
                    p.User = new byte[32];
                    p.AnonUser = new byte[32];
                    return AddWLanProfile(p);
                }
                case WLanCmd.FCAPP_CUSTOM_WLAN_ADDENTERPRISEPROFILE:
                {
                    var p = new WLanSlot { Ssid = r.Bytes(32), Key = r.Bytes(32), User = r.Bytes(32), AnonUser = r.Bytes(32) };
                    p.SecType = WLAN_SEC_ENTERPRISE;
                    p.Eap = r.Byte();
                    p.Priority = r.Byte();
                    if (p.Eap > (int)NurApi.WLAN_EAP_METHOD.PEAP1_PSK)
                        return Answer.Error(STATUS_INVALID_PARAMETER);
                    return AddWLanProfile(p);
                }
                case WLanCmd.FCAPP_CUSTOM_WLAN_REMOVEPROFILE:
                {
                    int index = r.Byte();
                    if (index == 0)
                        Array.Clear(mWLanProfiles, 0, WLAN_MAX_PROFILES);
                    else if (index > WLAN_MAX_PROFILES || mWLanProfiles[index - 1] == null)
                        return Answer.Error(STATUS_INVALID_PARAMETER);
                    else
                        mWLanProfiles[index - 1] = null;
                    return Answer.Ok(new byte[0]);
                }
                case WLanCmd.FCAPP_CUSTOM_WLAN_FILEWRITE_BEGIN:
                {
                    string name = ReadWLanName(r);
                    mWLanSegments.Clear();
                    mWLanOpenFile = name.Length > 0 ? name : null;
                    return mWLanOpenFile != null ? Answer.Ok(new byte[0]) : Answer.Error(STATUS_INVALID_PARAMETER);
                }
                case WLanCmd.FCAPP_CUSTOM_WLAN_FILEWRITE_SEGMENT:
                {
                    if (mWLanOpenFile == null)
                        return Answer.Error(STATUS_INVALID_PARAMETER);
                    byte[] seg = r.Bytes(WLAN_SEGMENT_SIZE);
                    if (CorruptNextWLanSegment)
                    {
                        CorruptNextWLanSegment = false;
                        seg[0] ^= 0xFF;
                    }
                    mWLanSegments.Add(seg);
                    return Answer.Ok(new byte[0]);
                }
                case WLanCmd.FCAPP_CUSTOM_WLAN_FILEWRITE_END:
                {
                    if (mWLanOpenFile == null)
                        return Answer.Error(STATUS_INVALID_PARAMETER);
                    int crc = (r.Byte() << 8) | r.Byte();
                    string name = mWLanOpenFile;
                    mWLanOpenFile = null;
                    byte[] file = AssembleWLanFile(crc);
                    if (file == null)
                        return Answer.Error(STATUS_MISMATCH);
                    WLanFiles[name] = file;
                    return Answer.Ok(new byte[0]);
                }
                case WLanCmd.FCAPP_CUSTOM_WLAN_FILEREMOVE:
                    return WLanFiles.Remove(ReadWLanName(r)) ? Answer.Ok(new byte[0]) : Answer.Error(STATUS_INVALID_PARAMETER);
                default:
                    return Answer.Error(STATUS_INVALID_COMMAND);
            }
        }

        private static Answer SetWLanFlag(Request r, ref bool flag)
        {
            int value = r.Byte();
            if (value > 1)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            flag = value == 1;
            return Answer.Ok(new byte[0]);
        }

        private Answer AddWLanProfile(WLanSlot p)
        {
            if (p.Priority > 7)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            int free = Array.IndexOf(mWLanProfiles, null);
            if (free < 0)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            mWLanProfiles[free] = p;
            return Answer.Ok(new byte[0]);
        }

        /// <summary>
        /// The profile the radio connects to: the highest priority, the lowest slot among equals.
        /// </summary>
        private WLanSlot WLanConnection()
        {
            // The radio counts as connected whenever it is enabled and any profile is stored; this
            // stub joins no real network, and the SSID it reports is simply the chosen profile's.
            WLanSlot best = null;
            if (!mWLanEnabled)
                return null;
            foreach (WLanSlot p in mWLanProfiles)
                if (p != null && (best == null || p.Priority > best.Priority))
                    best = p;
            return best;
        }

        private Answer WLanStatusAnswer()
        {
            WLanSlot conn = WLanConnection();
            int count = 0;
            foreach (WLanSlot p in mWLanProfiles)
                if (p != null)
                    count++;
            // The versions, chip id, IP addresses, MAC addresses, scan count and signal level
            // below are fixed values in this stub; a real WLAN module reports its own. The IP,
            // gateway, access point MAC and signal fields are filled whenever an enabled profile
            // exists, with no network actually joined.
            Packet s = new Packet()
                .Dword((uint)((mWLanEnabled ? 1 : 0) | (mWLanScan ? 2 : 0)))
                .Dword(0) // station role
                .Dword(conn != null ? 1u : 0u)
                .Dword((uint)count)
                .Dword((uint)mWLanLastError)
                .Dword(0x31) // chip id
                .Bytes(WLanText("1.0.0", 16)).Bytes(WLanText("1.0.0", 16)).Bytes(WLanText("1.0.0", 16)).Bytes(WLanText("1.0.0", 16))
                .Dword(1) // ROM version
                .Bytes(conn != null ? new byte[] { 192, 168, 1, 100 } : new byte[4])
                .Bytes(conn != null ? new byte[] { 192, 168, 1, 1 } : new byte[4])
                .Bytes(WLanMac)
                .Bytes(WLanText("StandIn-WLAN", 32))
                .Bytes(conn != null ? conn.Ssid : new byte[32])
                .Bytes(conn != null ? WLanApMac : new byte[6])
                .Dword(mWLanScan ? 10u : 0u)
                .Word(conn != null ? 0xC4 : 0) // -60 dBm
                .Word(conn != null ? 0xC4 : 0);
            byte[] status = new byte[WLAN_STATUS_SIZE];
            byte[] used = s.ToArray();
            Array.Copy(used, status, used.Length);
            return Answer.Ok(status);
        }

        private Answer WLanProfileAnswer(int index)
        {
            if (index < 1 || index > WLAN_MAX_PROFILES || mWLanProfiles[index - 1] == null)
                return Answer.Error(STATUS_INVALID_PARAMETER);
            WLanSlot p = mWLanProfiles[index - 1];
            return Answer.Ok(new Packet()
                .Dword((uint)index).Bytes(p.Ssid).Bytes(new byte[6]).Byte(p.SecType)
                .Bytes(p.Key).Bytes(p.User).Bytes(p.AnonUser)
                .Byte(0) // certificate index
                .Dword((uint)p.Eap).Dword((uint)p.Priority));
        }

        /// <summary>
        /// The frames carry no file length: every segment but the last is full, and the last one's
        /// length is the one (after which only padding zeros follow) whose CRC matches. Null when
        /// none matches.
        /// </summary>
        private byte[] AssembleWLanFile(int crc)
        {
            int count = mWLanSegments.Count;
            byte[] all = new byte[count * WLAN_SEGMENT_SIZE];
            for (int i = 0; i < count; i++)
                Array.Copy(mWLanSegments[i], 0, all, i * WLAN_SEGMENT_SIZE, WLAN_SEGMENT_SIZE);
            mWLanSegments.Clear();
            int minLen = count == 0 ? 0 : (count - 1) * WLAN_SEGMENT_SIZE + 1;
            int lastData = all.Length;
            while (lastData > minLen && all[lastData - 1] == 0)
                lastData--;
            for (int len = lastData; len <= all.Length; len++)
            {
                if ((NurApi.CRC16.Calc(all, 0, len) ^ 0xFFFF) == crc)
                {
                    byte[] file = new byte[len];
                    Array.Copy(all, file, len);
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads a file name: a zero pad byte, then at most 64 chars ended by a zero byte.
        /// </summary>
        private static string ReadWLanName(Request r)
        {
            r.Byte();
            StringBuilder name = new StringBuilder();
            int c;
            while (name.Length < WLAN_NAME_MAX && (c = r.Byte()) != 0)
                name.Append((char)c);
            return name.ToString();
        }

        private static byte[] WLanText(string s, int size)
        {
            byte[] b = new byte[size];
            Encoding.ASCII.GetBytes(s, 0, Math.Min(s.Length, size), b, 0);
            return b;
        }
    }
}
