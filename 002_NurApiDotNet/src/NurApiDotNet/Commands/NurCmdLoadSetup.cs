/*
 * Builds command 0x22, which reads the module setup or writes chosen fields of it. A 32-bit flag
 * mask selects the fields, one bit per field. CalculatePayloadSize, SerializePayload and
 * DeserializePayload all walk the bits in the same ascending order with the same field widths, so
 * adding or resizing a field means changing all three together. The reply starts with its own
 * mask, and the fields it names are parsed into the setup object held by the command. The flags
 * the module returned are kept apart from those requested.
 */
namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Nurapi LoadSetup interface.
    /// </summary>
    public class NurCmdLoadSetup : NurCmdWithResp<NurApi.ModuleSetup>
    {
        public const int CMD = 0x22;	/* LoadSetupCmd */

        /// <summary>
        /// In the write form this is the caller's object, so a parsed reply updates that same
        /// object. The read-only form creates its own.
        /// </summary>
        private NurApi.ModuleSetup mSetup;
        /// <summary>
        /// Flags as passed to the constructor, returned unchanged by GetSetupFlags.
        /// </summary>
        private int mSetupFlags;
        /// <summary>
        /// Mask the reply declared, which can differ from the requested one. Zero until a reply is
        /// parsed.
        /// </summary>
        private int mRetFlags;
        private bool mReadOnly;

        /// <summary>
        /// Get resulting setup.
        /// </summary>
        /// <returns></returns>
        public override NurApi.ModuleSetup GetResponse()
        {
            return mSetup;
        }

        /// <summary>
        /// Get setup flags.
        /// </summary>
        /// <returns></returns>
        public int GetSetupFlags()
        {
            return mSetupFlags;
        }

        public int GetReturnedFlags()
        {
            return mRetFlags;
        }

        /// <summary>
        /// Zero flags give an empty payload. Otherwise the size is 4 bytes for the mask dword plus
        /// the width of each selected field. For flags 0x0001 | 0x0004 this is 4 + 4 + 1 = 9. The
        /// top bit 0x80000000 adds nothing.
        /// </summary>
        private static int CalculatePayloadSize(int flags)
        {
            int len;
            if (flags == 0)
                return 0;

            len = 4;

            if ((flags & 0x0001) != 0x0000) len = len + 4;
            if ((flags & 0x0002) != 0x0000) len = len + 1;
            if ((flags & 0x0004) != 0x0000) len = len + 1;
            if ((flags & 0x0008) != 0x0000) len = len + 1;
            if ((flags & 0x0010) != 0x0000) len = len + 1;
            if ((flags & 0x0020) != 0x0000) len = len + 1;
            if ((flags & 0x0040) != 0x0000) len = len + 1;
            if ((flags & 0x0080) != 0x0000) len = len + 1;
            if ((flags & 0x0100) != 0x0000) len = len + 1;
            // The two trigger timeouts are 16-bit words, 2 bytes each, matching PacketWord in
            // SerializePayload.
            if ((flags & 0x0200) != 0x0000) len = len + 2;
            if ((flags & 0x0400) != 0x0000) len = len + 2;
            if ((flags & 0x0800) != 0x0000) len = len + 1;
            if ((flags & 0x1000) != 0x0000) len = len + 4;
            if ((flags & 0x2000) != 0x0000) len = len + 1;
            if ((flags & 0x4000) != 0x0000) len = len + 1;
            if ((flags & 0x8000) != 0x0000) len = len + 2;
            if ((flags & 0x00010000) != 0x00000000) len = len + 2;
            if ((flags & 0x00020000) != 0x00000000) len = len + 2;
            if ((flags & 0x00040000) != 0x00000000) len = len + 2;
            if ((flags & 0x00080000) != 0x00000000) len = len + 2;
            if ((flags & 0x00100000) != 0x00000000) len = len + 2;
            if ((flags & 0x00200000) != 0x00000000) len = len + 2;
            if ((flags & 0x00400000) != 0x00000000) len = len + 2;
            // Per-antenna power and per-antenna offset take four bytes each, one per antenna.
            if ((flags & 0x00800000) != 0x00000000) len = len + 4;
            if ((flags & 0x01000000) != 0x00000000) len = len + 4;
            if ((flags & 0x02000000) != 0x00000000) len = len + 4;
            if ((flags & 0x04000000) != 0x00000000) len = len + 2;
            // Extended antenna power takes 32 bytes, one per entry.
            if ((flags & 0x08000000) != 0x00000000) len = len + 32;
            if ((flags & 0x10000000) != 0x00000000) len = len + 1;
            if ((flags & 0x20000000) != 0x00000000) len = len + 1;
            if ((flags & 0x40000000) != 0x00000000) len = len + 2;
            return len;
        }

        /// <summary>
        /// Write form: the fields named by flags are taken from setup when serializing.
        /// </summary>
        public NurCmdLoadSetup(NurApi.ModuleSetup setup, int flags) : base(CMD, 0, CalculatePayloadSize(flags))
        {
            mSetup = setup;
            mSetupFlags = flags;
        }

        /// <summary>
        /// The read-only form sends only its flags, which select the fields to fetch; 0 asks for
        /// every field.
        /// </summary>
        public NurCmdLoadSetup(int flags = 0) : base(CMD, 0, CalculatePayloadSize(flags))
        {
            mSetup = new NurApi.ModuleSetup();
            mSetupFlags = flags;
            mReadOnly = true;
        }

        public override int SerializePayload(byte[] data, int offset)
        {
            int startPos = offset;

            // With no flags nothing is written, and only the log line is produced.
            if (mSetupFlags == 0)
            {
                mOwner.VLog(() => "Get setup: ALL");
                return offset - startPos;
            }

            offset += NurPacket.PacketDword(data, offset, mSetupFlags);

            // The read-only form stops after the mask, so the module receives only the list of
            // wanted fields.
            if (mReadOnly)
            {
                mOwner.VLog(() => "Get setup: " + NurApi.ModuleSetup.GetFlagsString(mSetupFlags));
                return offset - startPos;
            }
            else
            {
                mOwner.VLog(() => "Set setup: " + NurApi.ModuleSetup.GetFlagsString(mSetupFlags));
            }

            // From here each selected field is appended in ascending bit order. Skipping or
            // reordering one would shift every later field.
            if ((mSetupFlags & 0x0001) != 0)
                offset += NurPacket.PacketDword(data, offset, mSetup.linkFreq);

            if ((mSetupFlags & 0x0002) != 0)
                offset += NurPacket.PacketByte(data, offset, mSetup.rxDecoding);

            if ((mSetupFlags & 0x0004) != 0)
                offset += NurPacket.PacketByte(data, offset, mSetup.txLevel);

            if ((mSetupFlags & 0x0008) != 0)
                offset += NurPacket.PacketByte(data, offset, mSetup.txModulation);

            if ((mSetupFlags & 0x0010) != 0)
                offset += NurPacket.PacketByte(data, offset, mSetup.regionId);

            if ((mSetupFlags & 0x0020) != 0)
                offset += NurPacket.PacketByte(data, offset, mSetup.inventoryQ);

            if ((mSetupFlags & 0x0040) != 0)
                offset += NurPacket.PacketByte(data, offset, mSetup.inventorySession);

            if ((mSetupFlags & 0x0080) != 0)
                offset += NurPacket.PacketByte(data, offset, mSetup.inventoryRounds);

            if ((mSetupFlags & 0x0100) != 0)
                offset += NurPacket.PacketByte(data, offset, mSetup.antennaMask);

            if ((mSetupFlags & 0x0200) != 0)
                offset += NurPacket.PacketWord(data, offset, mSetup.scanSingleTriggerTimeout);

            if ((mSetupFlags & 0x0400) != 0)
                offset += NurPacket.PacketWord(data, offset, mSetup.inventoryTriggerTimeout);

            // selectedAntenna is cast to byte, so a negative value goes out as its
            // two's-complement byte (-1 as 0xFF). DeserializePayload reads it back as sbyte.
            if ((mSetupFlags & 0x0800) != 0)
                offset += NurPacket.PacketByte(data, offset, (byte)mSetup.selectedAntenna);

            if ((mSetupFlags & 0x1000) != 0)
                offset += NurPacket.PacketDword(data, offset, (int)mSetup.opFlags);

            if ((mSetupFlags & 0x2000) != 0)
                offset += NurPacket.PacketByte(data, offset, mSetup.inventoryTarget);

            if ((mSetupFlags & 0x4000) != 0)
                offset += NurPacket.PacketByte(data, offset, mSetup.inventoryEpcLength);

            // RSSI filter limits are signed and sent as one byte each. The parser reads them back
            // as sbyte.
            if ((mSetupFlags & 0x8000) != 0)
            {
                offset += NurPacket.PacketByte(data, offset, (byte)mSetup.readRssiFilter.min);
                offset += NurPacket.PacketByte(data, offset, (byte)mSetup.readRssiFilter.max);
            }

            if ((mSetupFlags & 0x00010000) != 0)
            {
                offset += NurPacket.PacketByte(data, offset, (byte)mSetup.writeRssiFilter.min);
                offset += NurPacket.PacketByte(data, offset, (byte)mSetup.writeRssiFilter.max);
            }

            if ((mSetupFlags & 0x00020000) != 0)
            {
                offset += NurPacket.PacketByte(data, offset, (byte)mSetup.inventoryRssiFilter.min);
                offset += NurPacket.PacketByte(data, offset, (byte)mSetup.inventoryRssiFilter.max);
            }

            if ((mSetupFlags & 0x00040000) != 0)
                offset += NurPacket.PacketWord(data, offset, mSetup.readTO);

            if ((mSetupFlags & 0x00080000) != 0)
                offset += NurPacket.PacketWord(data, offset, mSetup.writeTO);

            if ((mSetupFlags & 0x00100000) != 0)
                offset += NurPacket.PacketWord(data, offset, mSetup.lockTO);

            if ((mSetupFlags & 0x00200000) != 0)
                offset += NurPacket.PacketWord(data, offset, mSetup.killTO);

            if ((mSetupFlags & 0x00400000) != 0)
            {
                offset += NurPacket.PacketWord(data, offset, mSetup.periodSetup);
            }
            // perAntPower must hold at least 4 entries when this bit is set, or indexing throws.
            // perAntOffset below has the same rule.
            if ((mSetupFlags & 0x00800000) != 0)
            {
                for (int i = 0; i < 4; ++i)
                {
                    offset += NurPacket.PacketByte(data, offset, (byte)mSetup.perAntPower[i]);
                }
            }
            if ((mSetupFlags & 0x01000000) != 0)
            {
                for (int i = 0; i < 4; ++i)
                {
                    offset += NurPacket.PacketByte(data, offset, (byte)mSetup.perAntOffset[i]);
                }
            }
            if ((mSetupFlags & 0x02000000) != 0)
            {
                offset += NurPacket.PacketDword(data, offset, (int)mSetup.antennaMaskEx);
            }
            if ((mSetupFlags & 0x04000000) != 0)
            {
                offset += NurPacket.PacketByte(data, offset, (byte)mSetup.autotune.mode);
                offset += NurPacket.PacketByte(data, offset, (byte)mSetup.autotune.threshold_dBm);
            }
            // antPowerEx likewise needs at least 32 entries when this bit is set.
            if ((mSetupFlags & 0x08000000) != 0)
            {
                for (int i = 0; i < 32; ++i)
                {
                    offset += NurPacket.PacketByte(data, offset, (byte)mSetup.antPowerEx[i]);
                }
            }
            if ((mSetupFlags & 0x10000000) != 0)
            {
                offset += NurPacket.PacketByte(data, offset, mSetup.rxSensitivity);
            }
            if ((mSetupFlags & 0x20000000) != 0)
            {
                offset += NurPacket.PacketByte(data, offset, mSetup.rfProfile);
            }
            if ((mSetupFlags & 0x40000000) != 0)
            {
                offset += NurPacket.PacketWord(data, offset, mSetup.toSleepTime);
            }
            return offset - startPos;
        }

        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            // Status 5 is parsed as well as success. Any other status leaves the setup and the
            // returned flags untouched.
            if (status != NurApi.SUCCESS && status != 5)
                return;

            // The mask in the reply decides which fields follow, not the mask that was sent.
            int setupFlags = NurPacket.BytesToInt32(data, offset);
            offset += 4;

            if ((setupFlags & 0x0001) != 0)
            {
                mSetup.linkFreq = NurPacket.BytesToInt32(data, offset);
                offset += 4;
            }
            if ((setupFlags & 0x0002) != 0)
            {
                mSetup.rxDecoding = NurPacket.BytesToByte(data, offset);
                offset += 1;
            }
            if ((setupFlags & 0x0004) != 0)
            {
                mSetup.txLevel = NurPacket.BytesToByte(data, offset);
                offset += 1;
            }
            if ((setupFlags & 0x0008) != 0)
            {
                mSetup.txModulation = NurPacket.BytesToByte(data, offset);
                offset += 1;
            }
            if ((setupFlags & 0x0010) != 0)
            {
                mSetup.regionId = NurPacket.BytesToByte(data, offset);
                offset += 1;
            }
            if ((setupFlags & 0x0020) != 0)
            {
                mSetup.inventoryQ = NurPacket.BytesToByte(data, offset);
                offset += 1;
            }
            if ((setupFlags & 0x0040) != 0)
            {
                mSetup.inventorySession = NurPacket.BytesToByte(data, offset);
                offset += 1;
            }
            if ((setupFlags & 0x0080) != 0)
            {
                mSetup.inventoryRounds = NurPacket.BytesToByte(data, offset);
                offset += 1;
            }
            if ((setupFlags & 0x0100) != 0)
            {
                mSetup.antennaMask = NurPacket.BytesToByte(data, offset);
                offset += 1;
            }
            if ((setupFlags & 0x0200) != 0)
            {
                mSetup.scanSingleTriggerTimeout = NurPacket.BytesToWord(data, offset);
                offset += 2;
            }
            if ((setupFlags & 0x0400) != 0)
            {
                mSetup.inventoryTriggerTimeout = NurPacket.BytesToWord(data, offset);
                offset += 2;
            }
            if ((setupFlags & 0x0800) != 0)
            {
                // Read back as signed, so 0xFF gives -1.
                mSetup.selectedAntenna = (sbyte)(NurPacket.BytesToByte(data, offset));
                offset += 1;
            }
            if ((setupFlags & 0x1000) != 0)
            {
                mSetup.opFlags = (uint)NurPacket.BytesToDword(data, offset);
                offset += 4;
            }
            if ((setupFlags & 0x2000) != 0)
            {
                mSetup.inventoryTarget = NurPacket.BytesToByte(data, offset);
                offset += 1;
            }
            if ((setupFlags & 0x4000) != 0)
            {
                mSetup.inventoryEpcLength = NurPacket.BytesToByte(data, offset);
                offset += 1;
            }
            if ((setupFlags & 0x8000) != 0)
            {
                // Signed bytes, so 0xF0 becomes -16 for either limit.
                mSetup.readRssiFilter.min = (sbyte)data[offset];
                mSetup.readRssiFilter.max = (sbyte)data[offset + 1];
                offset += 2;
            }
            if ((setupFlags & 0x00010000) != 0)
            {
                mSetup.writeRssiFilter.min = (sbyte)data[offset];
                mSetup.writeRssiFilter.max = (sbyte)data[offset + 1];
                offset += 2;
            }
            if ((setupFlags & 0x00020000) != 0)
            {
                mSetup.inventoryRssiFilter.min = (sbyte)data[offset];
                mSetup.inventoryRssiFilter.max = (sbyte)data[offset + 1];
                offset += 2;
            }
            if ((setupFlags & 0x00040000) != 0)
            {
                mSetup.readTO = NurPacket.BytesToWord(data, offset);
                offset += 2;
            }
            if ((setupFlags & 0x00080000) != 0)
            {
                mSetup.writeTO = NurPacket.BytesToWord(data, offset);
                offset += 2;
            }
            if ((setupFlags & 0x00100000) != 0)
            {
                mSetup.lockTO = NurPacket.BytesToWord(data, offset);
                offset += 2;
            }
            if ((setupFlags & 0x00200000) != 0)
            {
                mSetup.killTO = NurPacket.BytesToWord(data, offset);
                offset += 2;
            }
            if ((setupFlags & 0x00400000) != 0)
            {
                mSetup.periodSetup = NurPacket.BytesToWord(data, offset);
                offset += 2;
            }
            if ((setupFlags & 0x00800000) != 0)
            {
                // Arrays are allocated only when missing. An existing array is filled in place, so
                // a caller's array is overwritten.
                if (mSetup.perAntPower == null)
                    mSetup.perAntPower = new int[4];
                for (int i = 0; i < 4; ++i)
                    mSetup.perAntPower[i] = (sbyte)data[offset + i];
                offset += 4;
            }
            if ((setupFlags & 0x01000000) != 0)
            {
                if (mSetup.perAntOffset == null)
                    mSetup.perAntOffset = new int[4];
                for (int i = 0; i < 4; ++i)
                    mSetup.perAntOffset[i] = (sbyte)data[offset + i];
                offset += 4;
            }
            if ((setupFlags & 0x02000000) != 0)
            {
                mSetup.antennaMaskEx = NurPacket.BytesToDword(data, offset);
                offset += 4;
            }
            if ((setupFlags & 0x04000000) != 0)
            {
                // Autotune is rebuilt from the raw mode byte and a signed threshold byte.
                mSetup.autotune = new NurApi.AutotuneSetup(data[offset], (sbyte)data[offset + 1]);
                offset += 2;
            }
            if ((setupFlags & 0x08000000) != 0)
            {
                if (mSetup.antPowerEx == null)
                    mSetup.antPowerEx = new int[32];
                for (int i = 0; i < 32; ++i)
                    mSetup.antPowerEx[i] = (sbyte)data[offset + i];
                offset += 32;
            }
            if ((setupFlags & 0x10000000) != 0)
            {
                // Single-byte fields are read straight from the buffer, advancing offset by one.
                mSetup.rxSensitivity = data[offset++];
            }
            if ((setupFlags & 0x20000000) != 0)
            {
                mSetup.rfProfile = data[offset++];
            }
            if ((setupFlags & 0x40000000) != 0)
            {
                // This is the last field, so offset is not advanced after it.
                mSetup.toSleepTime = (ushort)NurPacket.BytesToWord(data, offset);
            }

            // Copy returned flags to setup structure
            mRetFlags = setupFlags;
            // Both copies hold the reply's mask, so a caller can tell which fields of the setup
            // came from this reply.
            mSetup.ReturnedFlags = setupFlags;
            
        }
    }
}
