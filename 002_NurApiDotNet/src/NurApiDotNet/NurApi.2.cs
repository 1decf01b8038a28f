using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Reflection;

using NurApiDotNet.Exceptions;

namespace NurApiDotNet
{
    public partial class NurApi : IDisposable
    {
        /// <summary>
        /// Represents device capabilities
        /// </summary>
        public partial class DeviceCapabilites
        {
            /// <summary>
            /// Module type codes
            /// </summary>
            public enum ModuleTypeCode : int
            {
                /// <summary>NUR05W module type</summary>
                NUR05W = 0x01,
                /// <summary>NUR05WL module type</summary>
                NUR05WL = 0x02,
                /// <summary>NUR05WL2 module type</summary>
                NUR05WL2 = 0x03,
                /// <summary>NUR1W0 module type</summary>
                NUR1W0 = 0x04,
                /// <summary>NUR2 (1W) module type</summary>
                NUR2_1W = 0x05,
                /// <summary>NUR2 (0.1W) module type</summary>
                NUR2_01W = 0x06,
                /// <summary>NUR3 reserved module type</summary>
                NUR3_RSVD = 0x07,
                /// <summary>NUR3 FR (1W) module type</summary>
                NUR3FR_1W = 0x08,
                /// <summary>NUR3 MOD (1W) module type</summary>
                NUR3MOD_1W = 0x09
            }
        }

        /// <summary>
        /// This class represents a device diagnostics report.
        /// </summary>
        public class DiagReport
        {
            /// <summary>
            /// Module flags
            /// </summary>
            public uint flags;

            /// <summary>
            /// Uptime in seconds.
            /// </summary>
            public uint uptime;

            /// <summary>
            /// RF active time in seconds.
            /// </summary>
            public uint rfActiveTime;

            /// <summary>
            /// Temperature in Celsius.
            /// </summary>
            public int temperature;

            /// <summary>
            /// Count of received bytes.
            /// </summary>
            public uint bytesIn;

            /// <summary>
            /// Count of sent bytes.
            /// </summary>
            public uint bytesOut;

            /// <summary>
            /// Count of ignored bytes.
            /// </summary>
            public uint bytesIgnored;

            /// <summary>
            /// Count of antenna errors.
            /// </summary>
            public uint antennaErrors;

            /// <summary>
            /// Count of hardware errors.
            /// </summary>
            public uint hwErrors;

            /// <summary>
            /// Total tags inventoried.
            /// </summary>
            public uint invTags;

            /// <summary>
            /// Total tags with collisions.
            /// </summary>
            public uint invColl;

            /// <summary>
            /// Total read operations.
            /// </summary>
            public uint readTags;

            /// <summary>
            /// Total read errors.
            /// </summary>
            public uint readErrors;

            /// <summary>
            /// Total write operations.
            /// </summary>
            public uint writeTags;

            /// <summary>
            /// Total write errors.
            /// </summary>
            public uint writeErrors;

            /// <summary>
            /// Count of error conditions.
            /// </summary>
            public uint errorConds;

            /// <summary>
            /// Total setup errors.
            /// </summary>
            public uint setupErrs;

            /// <summary>
            /// Total invalid commands.
            /// </summary>
            public uint invalidCmds;

            /// <summary>
            /// Constructor
            /// </summary>
            public DiagReport()
            { }
        }

        /// <summary>
        /// This class represents an Ethernet configuration.
        /// </summary>
        public class EthConfig
        {
            /// <summary>
            /// Current Ethernet transport status.
            /// </summary>
            public byte transport;

            /// <summary>
            /// Ethernet title string.
            /// </summary>
            public string title;

            /// <summary>
            /// Ethernet implementation version.
            /// </summary>
            public int version;

            /// <summary>
            /// Current IP address.
            /// </summary>
            public byte[] ip;

            /// <summary>
            /// Current subnet mask.
            /// </summary>
            public byte[] mask;

            /// <summary>
            /// Current default gateway.
            /// </summary>
            public byte[] gw;

            /// <summary>
            /// Interface address type.
            /// </summary>
            public byte addrType;

            /// <summary>
            /// Statically configured IP address.
            /// </summary>
            public byte[] staticip;

            /// <summary>
            /// MAC address.
            /// </summary>
            public byte[] mac;

            /// <summary>
            /// TCP port number reader listens for new connections.
            /// </summary>
            public int serverPort;

            /// <summary>
            /// Programmed Host mode to be used.
            /// </summary>
            public byte hostmode;

            /// <summary>
            /// Programmed Host IP address.
            /// </summary>
            public byte[] hostip;

            /// <summary>
            /// Programmed Host TCP port number.
            /// </summary>
            public int hostPort;

            /// <summary>
            /// Reserved for futher use.
            /// </summary>
            public byte[] reserved;
        }
        
        /// <summary>
        /// Inventory extended filter class.
        /// </summary>
        public struct InventoryExFilter
        {
            /// <summary>
            /// Filter truncate mode.
            /// --> True  - Disable truncate mode.
            /// --> False - Enable truncate mode.
            /// Truncate mode will cut away all unnecessary EPC MSBs present in the tag ID.Meaningful
            /// only when mask_bitlength is greater than 0.
            /// </summary>
            public bool truncate;

            /// <summary>
            /// Inventory target to be used on filtering. Containts either constant
            /// NUR_GEN2_INV_TARGET_A or NUR_GEN2_INV_TARGET_B.
            /// </summary>
            public byte target;

            /// <summary>
            /// Inventory action to be used on filtering. Valid actions are:
            /// -  NUR_GEN2_INV_ACTION_DO_DEFAULT
            /// -  NUR_GEN2_INV_ACTION_SKIP_DEFAULT
            /// -  NUR_GEN2_INV_ACTION_DEV1_DEFAULT
            /// -  NUR_GEN2_INV_ACTION_DEV2_DEFAULT
            /// </summary>
            public byte action;

            /// <summary>
            /// Memory bank to be used on filtering.
            /// Valid options are: NUR_DC_GEN2_BANK_EPC,  NUR_DC_GEN2_BANK_TID and
            /// NUR_DC_GEN2_BANK_USER
            /// </summary>
            public byte bank;

            /// <summary>
            /// Memory address (in bits) to be used on filtering. Current API implementation does not
            /// support any other value than 32. 
            /// Value should be aligned to word.
            /// </summary>
            public uint address;

            /// <summary>
            /// Filter bit length. Zero disables masking.
            /// </summary>
            public int maskBitLength;

            /// <summary>
            /// Filter bit mask.
            /// </summary>
            public byte[] maskData;

            /// <summary>
            /// Constructs new InventoryExFilter
            /// </summary>
            /// <param name="tru">Filter truncate mode.</param>
            /// <param name="targ">Inventory target to be used on filtering.</param>
            /// <param name="act">Inventory action to be used on filtering.</param>
            /// <param name="b">Memory bank to be used on filtering.</param>
            /// <param name="addr">Memory address (in bits) to be used on filtering.</param>
            /// <param name="mbl">Filter bit length. Zero disables masking.</param>
            /// <param name="md">Filter bit mask.</param>
            public InventoryExFilter(bool tru, byte targ, byte act, byte b, uint addr, int mbl, byte[] md)
            {
                truncate = tru;
                target = targ;
                action = act;
                bank = b;
                address = addr;
                maskBitLength = mbl;
                // The mask is copied into a new array, so later edits to the caller's array do not
                // reach this filter. A null mask throws here, so pass an empty array when masking
                // is not used.
                maskData = new byte[md.Length];
                md.CopyTo(maskData, 0);
            }

            /// <summary>
            /// Returns filter byte size.
            /// </summary>
            /// <returns>Filter byte size.</returns>
            internal int GetFilterByteSize()
            {
                // The fixed part is 9 bytes: one byte plus two 4-byte fields. The mask bytes are
                // added after it.
                int len = 1 + 4 + 4;
                int nBytes = 0;
                // A mask length of zero or below adds no mask bytes, and then maskData is not
                // checked at all.
                if (maskBitLength > 0)
                {
                    // The bit length is rounded up to whole bytes. For example, 12 mask bits need
                    // 2 bytes, so the size is 9 + 2 = 11.
                    nBytes = BitLenToByteLen(maskBitLength);
                    // The bit length is compared with MAX_BLOCKLOCK_WORDS. maskData must hold at
                    // least the rounded-up byte count, and any extra bytes are ignored in the
                    // size.
                    if (maskBitLength > MAX_BLOCKLOCK_WORDS || maskData == null || maskData.Length < nBytes)
                    {
                        throw new NurApiInvalidParameterException("Invalid parameter", "GetFilterByteSize",
                            "C:\\Users\\developer\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\Resp\\InventoryExParams.cs", 80);
                    }
                    len += nBytes;
                }
                return len;
            }
        }

        /// <summary>
        /// Inventory extended parameters class.
        /// </summary>
        public class InventoryExParams
        {
            /// <summary>
            /// Current Gen2 Q-value
            /// </summary>
            public int Q;

            /// <summary>
            /// Gen2 session which is used on inventory. Valid options are
            /// 0 - Session S0
            /// 1 - Session S1
            /// 2 - Session S2
            /// 3 - Session S3
            /// </summary>
            public int session;
            /// <summary>
            /// Inventory round count.
            /// </summary>
            public int rounds;

            /// <summary>
            /// Tag transit timeout in milliseconds.
            /// </summary>
            public int transitTime;

            /// <summary>
            /// Inventory target. 
            /// 0 - A
            /// 1 - B
            /// </summary>
            public int inventoryTarget;

            /// <summary>
            /// Inventory select state. Indicates how Gen2 SL bit is used during inventory process. Valid options are
            /// 0 - Only tags that have deasserted SL bit are inventoried.
            /// 1 - Only tags that have asserted SL bit are inventoried.
            /// 2 - Only tags that have deasserted SL bit are inventoried and the SL bit is updated for all
            ///     applicable tags.
            /// 3 - Only tags that have asserted SL bit are inventoried and the SL bit is updated for all
            ///     applicable tags.
            /// </summary>
            public int inventorySelState;
        }

        /// <summary>
        /// Module setup items.
        /// </summary>
        public class ModuleSetup : ICloneable
        {
            /// <summary>
            /// Link frequency option.
            /// </summary>
            public int linkFreq;

            /// <summary>
            /// Rx decoding setup item.
            /// </summary>
            public int rxDecoding;

            /// <summary>
            /// Transmitter power level (0-1000).
            /// </summary>
            public int txLevel;

            /// <summary>
            /// Transmitter modulation option.
            /// </summary>
            public int txModulation;

            /// <summary>
            /// Region selection.
            /// </summary>
            public int regionId;

            /// <summary>
            /// Inventory Q-parameter (0-15).
            /// </summary>
            public int inventoryQ;

            /// <summary>
            /// Inventory round session.
            /// </summary>
            public int inventorySession;

            /// <summary>
            /// Inventory round count.
            /// </summary>
            public int inventoryRounds;

            /// <summary>
            /// Antenna mask.
            /// </summary>
            public int antennaMask;

            /// <summary>
            /// Single antenna trigger timeout in milliseconds.
            /// </summary>
            public int scanSingleTriggerTimeout;

            /// <summary>
            /// Inventory trigger timeout in milliseconds.
            /// </summary>
            public int inventoryTriggerTimeout;

            /// <summary>
            /// Selected antenna (-1 = all):
            /// 0: Antenna 0
            /// 1: Antenna 1
            /// 2: Antenna 2
            /// 3: Antenna 3
            /// </summary>
            public int selectedAntenna;

            /// <summary>
            /// 32-bit flags for determining reader operations.
            /// </summary>
            public uint opFlags;

            /// <summary>
            /// Inventory target:
            /// 0 - A
            /// 1 - B
            /// </summary>
            public int inventoryTarget;

            /// <summary>
            /// Inventory EPC length filter (0 = disabled).
            /// </summary>
            public int inventoryEpcLength;

            /// <summary>
            /// Set read RSSI filter.
            /// </summary>
            public RssiFilter readRssiFilter = new RssiFilter();

            /// <summary>
            /// Set write RSSI filter.
            /// </summary>
            public RssiFilter writeRssiFilter = new RssiFilter();

            /// <summary>
            /// Set inventory RSSI filter.
            /// </summary>
            public RssiFilter inventoryRssiFilter = new RssiFilter();

            /// <summary>
            /// Read operation timeout.
            /// </summary>
            public int readTO;

            /// <summary>
            /// Write operation timeout.
            /// </summary>
            public int writeTO;

            /// <summary>
            /// Lock operation timeout.
            /// </summary>
            public int lockTO;

            /// <summary>
            /// Kill operation timeout.
            /// </summary>
            public int killTO;

            /// <summary>
            /// Period setup.
            /// </summary>
            public int periodSetup;

            /// <summary>
            /// Per antenna TX power in dBm.
            /// </summary>
            [Obsolete("perAntPower is obsolete. Use antPowerEx instead.", false)]
            public int[] perAntPower = new int[4];

            /// <summary>
            /// Per antenna TX power offset in decibels.
            /// </summary>
            [Obsolete("perAntOffset is obsolete. Use antPowerEx instead.", false)]
            public int[] perAntOffset = new int[4];

            /// <summary>
            /// Extended antenna mask, allows to enable up to 32 antennas.
            /// </summary>
            public uint antennaMaskEx;

            /// <summary>
            /// RFID Autotune setup
            /// </summary>
            public AutotuneSetup autotune = new AutotuneSetup();

            /// <summary>
            /// Extended per antenna TX power in dBm.
            /// To use extended antenna mask, this should be used instead of perAntPower field.
            /// </summary>
            public int[] antPowerEx = new int[32];

            /// <summary>
            /// Set RF receiver sensitivity
            /// </summary>
            public int rxSensitivity;

            /// <summary>
            /// Set RF profile
            /// </summary>
            public int rfProfile;

            /// <summary>
            /// Sleep timeout (0 = disable)
            /// </summary>
            public int toSleepTime;

            /// <summary>
            /// Clone ModuleSetup instance.
            /// </summary>
            /// <returns>Cloned instance.</returns>
            public object Clone()
            {
                // This is a shallow copy. The arrays and the RssiFilter and AutotuneSetup objects
                // stay shared with the source, so writing into the clone's perAntPower or
                // antPowerEx elements also changes the original.
                return this.MemberwiseClone();
            }

            /// <summary>
            /// Flags of returned module setup structure.
            /// </summary>
            public int ReturnedFlags { get; internal set; }

            #region Static content

            /// <summary>
            /// Each entry maps a public field name to one bit of the setup flag word. GetDiffFlags
            /// and the helpers below find the fields by these exact names through reflection, so
            /// renaming a field without changing its key breaks that lookup.
            /// </summary>
            internal static Dictionary<string, int> Member2SetupFlag { get; private set; }

            static ModuleSetup()
            {
                // Bits 0 to 30 are used, one per field, in declaration order. Bit 31 would make
                // the int negative.
                Member2SetupFlag = new Dictionary<string, int>();

                Member2SetupFlag.Add("linkFreq", 1 << 0);
                Member2SetupFlag.Add("rxDecoding", 1 << 1);
                Member2SetupFlag.Add("txLevel", 1 << 2);
                Member2SetupFlag.Add("txModulation", 1 << 3);
                Member2SetupFlag.Add("regionId", 1 << 4);
                Member2SetupFlag.Add("inventoryQ", 1 << 5);
                Member2SetupFlag.Add("inventorySession", 1 << 6);
                Member2SetupFlag.Add("inventoryRounds", 1 << 7);
                Member2SetupFlag.Add("antennaMask", 1 << 8);
                Member2SetupFlag.Add("scanSingleTriggerTimeout", 1 << 9);
                Member2SetupFlag.Add("inventoryTriggerTimeout", 1 << 10);
                Member2SetupFlag.Add("selectedAntenna", 1 << 11);
                Member2SetupFlag.Add("opFlags", 1 << 12);
                Member2SetupFlag.Add("inventoryTarget", 1 << 13);
                Member2SetupFlag.Add("inventoryEpcLength", 1 << 14);
                Member2SetupFlag.Add("readRssiFilter", 1 << 15);
                Member2SetupFlag.Add("writeRssiFilter", 1 << 16);
                Member2SetupFlag.Add("inventoryRssiFilter", 1 << 17);
                Member2SetupFlag.Add("readTO", 1 << 18);
                Member2SetupFlag.Add("writeTO", 1 << 19);
                Member2SetupFlag.Add("lockTO", 1 << 20);
                Member2SetupFlag.Add("killTO", 1 << 21);
                Member2SetupFlag.Add("periodSetup", 1 << 22);
                Member2SetupFlag.Add("perAntPower", 1 << 23);
                Member2SetupFlag.Add("perAntOffset", 1 << 24);
                Member2SetupFlag.Add("antennaMaskEx", 1 << 25);
                Member2SetupFlag.Add("autotune", 1 << 26);
                Member2SetupFlag.Add("antPowerEx", 1 << 27);
                Member2SetupFlag.Add("rxSensitivity", 1 << 28);
                Member2SetupFlag.Add("rfProfile", 1 << 29);
                Member2SetupFlag.Add("toSleepTime", 1 << 30);
            }

            /// <summary>
            /// A field is included when its bit is set in flags. Unknown bits are ignored, and
            /// flags of zero give an empty list.
            /// </summary>
            internal static List<KeyValuePair<string, int>> GetMemberNames(int flags)
            {
                List<KeyValuePair<string, int>> KeyNames = new List<KeyValuePair<string, int>>();
                foreach (KeyValuePair<string, int> pair in Member2SetupFlag)
                {
                    if ((pair.Value & flags) != 0)
                    {
                        KeyNames.Add(pair);
                    }
                }
                return KeyNames;
            }

            /// <summary>
            /// This builds a readable list of the set bits. For example, flags 0x5 gives "linkFreq
            /// | txLevel", and zero gives an empty string.
            /// </summary>
            internal static string GetFlagsString(int flags)
            {
                string flagStr = "";
                foreach (KeyValuePair<string, int> pair in Member2SetupFlag)
                {
                    if ((pair.Value & flags) != 0)
                    {
                        if (flagStr.Length > 0)
                        {
                            flagStr += " | ";
                        }
                        flagStr += pair.Key;
                    }
                }
                return flagStr;
            }
            #endregion

            /// <summary>
            /// Returns the flags, limited to those requested, whose fields differ between this
            /// instance and other.
            /// </summary>
            internal int GetDiffFlags(ModuleSetup other, int flags)
            {
                int diffFlags = 0;

                var fflags = GetMemberNames(flags);
                foreach (KeyValuePair<string, int> pair in fflags)
                {
                    // GetField returns null if a key names no public field, and the next call
                    // would then throw.
                    FieldInfo field = typeof(ModuleSetup).GetField(pair.Key);
                    var v1 = field.GetValue(this);
                    var v2 = field.GetValue(other);
                    // Equals is used for each field. For the array fields (perAntPower,
                    // perAntOffset, antPowerEx) this compares references, so two arrays with the
                    // same contents still count as different. RssiFilter overrides Equals and is
                    // compared by value. A null value in this instance throws here.
                    if (!v1.Equals(v2))
                    {
                        diffFlags |= pair.Value;
                    }
                }

                return diffFlags;
            }


            // Sets a field incoming object if it is a ValueType or an instance with ICloneable interface.
            // Otherwise returns false.
            internal bool SetField(FieldInfo setupField, object val)
            {
                // Value types are boxed when copied, so the assigned value is independent of the
                // source.
                if (setupField.FieldType.IsValueType)
                {
                    setupField.SetValue(this, val);
                }
                else if (typeof(ICloneable).IsAssignableFrom(setupField.FieldType))
                {
                    // ICloneable fields receive a clone, so this setup does not share the filter
                    // or autotune object with the source. A null val throws on the Clone call.
                    setupField.SetValue(this, (val as ICloneable).Clone());
                }
                else
                {
                    // Arrays and other reference types are assigned by reference and stay shared.
                    // The false result tells the caller that no copy was made.
                    setupField.SetValue(this, val);

                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// This class contains module firmware version information.
        /// </summary>
        public class ModuleVersions
        {
            /// <summary>
            /// Tells if module is in application mode or in bootloader mode.
            /// </summary>
            public bool isApplicationMode;

            /// <summary>
            /// Indicator which tells what kind of firmware is running on the module.
            /// R values indicate ISO firmware, F values indicate EPCglobal firmware.
            /// </summary>
            public char mode;

            /// <summary>
            /// Gets application version if in application mode (bootloader otherwise).
            /// </summary>
            public string applicationVersion
            {
                get
                {
                    // primaryVersion and secondaryVersion swap roles depending on the mode. The
                    // primary string belongs to whichever image is running right now.
                    if (isApplicationMode)
                        return primaryVersion;
                    else
                        return secondaryVersion;
                }
            }

            /// <summary>
            /// Gets bootloader version if in bootloader mode (application otherwise).
            /// </summary>
            public string bootloaderVersion
            {
                get
                {
                    if (isApplicationMode)
                        return secondaryVersion;
                    else
                        return primaryVersion;
                }
            }

            /// <summary>
            /// Primary module version information.
            /// </summary>
            public string primaryVersion;

            /// <summary>
            /// Secondary module version information.
            /// </summary>
            public string secondaryVersion;
        }

        /// <summary>
        /// Permalock response class.
        /// </summary>
        public class PermalockResp
        {
            /// <summary>
            /// Bank to be used.
            /// </summary>
            public int bank;

            /// <summary>
            /// Block address to start from.
            /// </summary>
            public uint from;

            /// <summary>
            /// Length of the mask, (number of elements in the mask)
            /// </summary>
            public int nBlocks;

            /// <summary>
            /// Lock states
            /// </summary>
            public ushort[] lockStates;
        }

        /// <summary>
        /// This class contains information about the device.
        /// </summary>
        public class ReaderInfo
        {
            /// <summary>
            /// Returns version string (eg. "2.0-D") 
            /// </summary>
            /// <returns>Combined software version string.</returns>
            public string GetVersionString()
            {
                // For example, major 2, minor 0 and devBuild 'D' give "2.0-D".
                return String.Format("{0}.{1}-{2}", swVerMajor, swVerMinor, devBuild);
            }

            /// <summary>
            /// Reader serial number.
            /// </summary>
            public string serial;

            /// <summary>
            /// Alternative name for the serial number.
            /// </summary>
            public string altSerial;

            /// <summary>
            /// Reader name string.
            /// </summary>
            public string name;

            /// <summary>
            /// FCC ID if set in production information.
            /// </summary>
            public string fccId;

            /// <summary>
            /// Reader hardware version string.
            /// </summary>
            public string hwVersion;

            /// <summary>
            /// Software version major.
            /// </summary>
            public int swVerMajor;

            /// <summary>
            /// Software version minor.
            /// </summary>
            public int swVerMinor;

            /// <summary>
            /// Software version release type.
            /// D = Development
            /// B = Beta
            /// R = Release
            /// </summary>
            public char devBuild;

            /// <summary>
            /// Number of GPIOs therse is in reader.
            /// </summary>
            public int numGpio;

            /// <summary>
            /// Number of sensors
            /// </summary>
            public int numSensors;

            /// <summary>
            /// Number of regions in reader.
            /// </summary>
            public int numRegions;

            /// <summary>
            /// Number of antenans that is actually connected to currently selected antenna port.
            /// </summary>
            public int numAntennas;

            /// <summary>
            /// Maximum number of connected antenas.
            /// </summary>
            public int maxAntennas;
        }

        /// <summary>
        /// Contains Reflected Power measurement data.
        /// </summary>
        public class ReflectedPowerInfo
        {
            /// <summary>
            /// I-Part of the reflected measurement.
            /// </summary>
            public int iPart;

            /// <summary>
            /// Q-Part of the reflected measurement.
            /// </summary>
            public int qPart;

            /// <summary>
            /// Divider factor to be used in conversion.
            /// </summary>
            public int div;

            /// <summary>
            /// Frequency of measurement in kHz.
            /// </summary>
            public uint freq;

            /// <summary>
            /// Converts and returns value as dBm value.
            /// </summary>
            public double dBm
            {
                get
                {
                    double val;
                    // When div is zero, iPart is read as already scaled by 1000. For example,
                    // 12500 gives 12.5.
                    if (div == 0)
                    {
                        val = iPart / 1000.0;
                    }
                    else
                    {
                        // The magnitude of the I/Q vector is divided by div and then turned into
                        // decibels with 20*log10. For example, i=300, q=400 and div=10 give a
                        // magnitude of 500, divided to 50, which is about 33.98.
                        val = Math.Sqrt((iPart * iPart) + (qPart * qPart));
                        val = val / div;
                        val = Math.Log10(val) * 20;
                        if (Double.IsInfinity(val))
                        {
                            val = 0.0;
                        }
                    }
                    return val;
                }
            }
        }

        /// <summary>
        /// Describes region information in reader.
        /// </summary>
        public class RegionInfo
        {
            /// <summary>
            /// Region name string.
            /// </summary>
            public string name;

            /// <summary>
            /// Region ID for the region. Use this ID when region is selected.
            /// </summary>
            public uint regionId;

            /// <summary>
            /// First channel frequency in kHz.
            /// </summary>
            public uint baseFrequency;

            /// <summary>
            /// Each channel spacing in kHz.
            /// </summary>
            public uint channelSpacing;

            /// <summary>
            /// Number of available channels in region.
            /// </summary>
            public uint channelCount;

            /// <summary>
            /// Maximum allowed time in ms to stay in one channel.
            /// </summary>
            public uint channelTime;
        }

        /// <summary>
        /// This class represents a RSSI filter configuration.
        /// </summary>
        public class RssiFilter : ICloneable
        {
            /// <summary>
            /// Clone an instance.
            /// </summary>
            /// <returns></returns>
            public object Clone()
            {
                return this.MemberwiseClone();
            }

            /// <summary>
            /// Minimum acceptable RSSI value.
            /// </summary>
            public int min;

            /// <summary>
            /// Maximum acceptable RSSI value.
            /// </summary>
            public int max;

            /// <summary>
            /// Compares RSSI filter settings..
            /// </summary>
            /// <param name="obj">Object to be compared.</param>
            /// <returns>True if objects are equal</returns>
            public override bool Equals(object obj)
            {
                if (obj == null || !GetType().Equals(obj.GetType()))
                    return false;
                RssiFilter t = (RssiFilter)obj;
                // Equality depends only on min and max. ModuleSetup.GetDiffFlags relies on this to
                // compare the filter fields by value.
                return min == t.min && max == t.max;
            }

            /// <summary>
            /// Gets a hash code for this instance.
            /// </summary>
            /// <returns>Hash code for this instance.</returns>
            public override int GetHashCode()
            {
                // This hash is consistent with Equals. Swapped values, such as (1,2) and (2,1),
                // get the same hash.
                return min.GetHashCode() + max.GetHashCode();
            }

            /// <summary>
            /// Constructs an RSSI filter with default values.
            /// </summary>
            public RssiFilter()
            {
            }

            /// <summary>
            /// Constructs an RSSI filter for min and max values.
            /// </summary>
            /// <param name="min">minimum value to be used.</param>
            /// <param name="max">maximum value to be used.</param>
            public RssiFilter(int min, int max)
            {
                this.min = min;
                this.max = max;
            }
        }

        /// <summary>
        /// Scan channel information class
        /// </summary>
        public class ScanChannelInfo
        {
            /// <summary>
            /// Channel frequency in kHz.
            /// </summary>
            public uint freq;

            /// <summary>
            /// Measured RSSI value.
            /// </summary>
            public int rssi;

            /// <summary>
            /// Raw I and Q present the frequency component basened on [freq]
            /// </summary>
            public int rawiq;
        }

        /// <summary>
        /// Sensor configuration for digital input sensor.
        /// </summary>
        public class SensorConfig
        {
            /// <summary>
            /// Flag to tell if sensor action on Module Tap is enabled.
            /// </summary>
            public bool tapEnabled;

            /// <summary>
            /// Sensor action on Module Tap.
            /// </summary>
            public int tapAction;

            /// <summary>
            /// Flag to tell if sensor action on Module Light is enabled.
            /// </summary>
            public bool lightEnabled;

            /// <summary>
            /// Sensor action on Module Light. 
            /// </summary>
            public int lightAction;
        }

        /// <summary>
        /// Reader system info.
        /// </summary>
        public class SystemInfo
        {
            /// <summary>
            /// Reserved for futher use.
            /// </summary>
            public uint blAddr;

            /// <summary>
            /// Reserved for futher use.
            /// </summary>
            public uint appAddr;

            /// <summary>
            /// Reserved for futher use.
            /// </summary>
            public uint vectorBase;

            /// <summary>
            /// Reserved for futher use.
            /// </summary>
            public uint appSzWord;

            /// <summary>
            /// Reserved for futher use.
            /// </summary>
            public uint appCRCWord;

            /// <summary>
            /// Module flash size.
            /// </summary>
            public uint szFlash;

            /// <summary>
            /// Module SRAM size.
            /// </summary>
            public uint szSram;

            /// <summary>
            /// Reserved for futher use.
            /// </summary>
            public uint stackTop;

            /// <summary>
            /// Reserved for futher use.
            /// </summary>
            public uint nvSetAddr;

            /// <summary>
            /// Reserved for futher use.
            /// </summary>
            public uint szNvSettings;

            /// <summary>
            /// Reserved for futher use.
            /// </summary>
            public uint mainStackUsage;

            /// <summary>
            /// Reserved for futher use 
            /// </summary>
            public uint szUsedSram; 

            /// <summary>
            /// Reserved for futher use.
            /// </summary>
            public uint szTagBuffer;
        }

        /// <summary>
        /// This is a simple class that holds tag data returned by API.
        /// </summary>
        public class TagDataEx
        {
            /// <summary>
            /// Relative timestamp as it was spotted relative to reception of this TagData record.
            /// </summary>
            public UInt16 timestamp;

            /// <summary>
            /// Resolved RSSI in dB.
            /// </summary>
            public sbyte rssi;

            /// <summary>
            /// Scaled RSSI in dB.
            /// </summary>
            public sbyte scaledRssi;

            /// <summary>
            /// RX frequency channel at which this tag was heard (in kHz) at the time of storing record.
            /// </summary>
            public uint freq;

            /// <summary>
            /// Tag PC value                        
            /// </summary>
            public UInt16 pc;

            /// <summary>
            /// RX channel
            /// </summary>
            public byte channel;

            /// <summary>	
            /// Antenna ID
            /// </summary>
            public byte antennaId;

            /// <summary>	
            /// EPC length
            /// </summary>
            public byte epcLen;

            /// <summary>	
            /// EPC data
            /// </summary>
            public byte[] epc;

            /// <summary>	
            /// Amount of IR Sensor data
            /// </summary>
            public byte dataLen;


            /// <summary>	
            /// IR Sensor data buffer
            /// </summary>
            public byte[] irData;

            /// <summary>	
            /// Extended PC value as word 1                        
            /// </summary>
            public UInt16 xpc_w1;

            /// <summary>	
            /// Extended PC value as word 2                        
            /// </summary>
            public UInt16 xpc_w2;
        }

        /// <summary>
        /// This is a simple class that holds tag data returned by API.
        /// </summary>
        public class TagData : TagDataEx
        {
            
        }

        /// <summary>
        /// This class holds tag tracing data.
        /// </summary>
        public class TraceTagData
        {
            /// <summary>
            /// Tag RSSI (dBm).
            /// </summary>
            public int rssi;

            /// <summary>
            /// Scaled tag RSSI (dBm)
            /// </summary>
            public int scaledRssi;

            /// <summary>
            /// Antenna ID this inventory was hit.
            /// </summary>
            public int antennaID;

            /// <summary>
            /// Tag EPCn length in bytes.
            /// </summary>
            public int epcLen;

            /// <summary>
            /// Tag EPC binary data.
            /// </summary>
            public byte[] epc;

            /// <summary>
            /// Tag EPC as string.
            /// </summary>
            public string epcStr;
        }

        /// <summary>
        /// This class contains the parameters used in returned response data of V2 Read Buffer command response.
        /// </summary>
        public class V2ReadBufferResp
        {
            /// <summary>
            /// Count of returned bits.
            /// </summary>
            public int bitLength;
            /// <summary>
            /// Bits returned by the response. The length of the data in the buffer is calculated by the formula (bitLen+7)/8.
            /// </summary>
            public byte[] buffer;
        }

        /// <summary>
        /// Instance that wraps tag information.
        /// </summary>
        public class Tag : ICloneable
        {
            /// <summary>
            /// Api instance. Setting this member will allow instance methods call API functions.
            /// </summary>
            public NurApi hApi;

            /// <summary>
            /// Relative timestamp as it was spotted relative to reception of this TagData record.
            /// </summary>
            public UInt16 timestamp;

            /// <summary>
            /// Resolved RSSI in dB.
            /// </summary>
            public sbyte rssi;

            /// <summary>
            /// Scaled RSSI in dB.
            /// </summary>
            public sbyte scaledRssi;

            /// <summary>
            /// RX frequency channel at which this tag was heard (in kHz) at the time of storing record.
            /// </summary>
            public uint frequency;

            /// <summary>
            /// Tag PC value                        
            /// </summary>
            public UInt16 pc;

            /// <summary>
            /// RX channel the tag heard.
            /// </summary>
            public byte channel;

            /// <summary>	
            /// Antenna ID the tag heard.
            /// </summary>
            public byte antennaId;

            /// <summary>	
            /// Extended PC value as word 1                        
            /// </summary>
            public UInt16 xpc_w1;

            /// <summary>	
            /// Extended PC value as word 2                        
            /// </summary>
            public UInt16 xpc_w2;

            /// <summary>
            /// Has this tag updated?
            /// </summary>
            public bool IsUpdated
            {
                get
                {
                    // Reading this property also clears the flag, so each change is reported only
                    // once. Even a debugger watch or a logging read uses it up.
                    bool res = mIsUpdated;
                    mIsUpdated = false;
                    return res;
                }
                set
                {
                    mIsUpdated = value;
                }
            }

            /// <summary>
            /// Is this tag added?
            /// </summary>
            public bool IsAdded
            {
                get
                {
                    // Like IsUpdated, this is read-and-clear. A second read returns false.
                    bool res = mIsAdded;
                    mIsAdded  = false;
                    return res;
                }
                set
                {
                    mIsAdded = value;
                }
            }

            private bool mIsUpdated;
            private bool mIsAdded;

            /// <summary>
            /// User defined user data for the tag.
            /// </summary>
            public object UserData;

            /// <summary>
            /// User defined user data for the tag.
            /// </summary>
            [Obsolete("Use UserData instead")]
            public object userData
            {
                get
                {
                    return UserData;
                }
                set
                {
                    UserData = value;
                }
            }

            /// <summary>
            /// First seen time in UTC.
            /// </summary>
            public DateTime FirstSeenUtc = DateTime.UtcNow;

            /// <summary>
            /// Last seen time in UTC.
            /// </summary>
            public DateTime LastSeenUtc = DateTime.UtcNow;

            /// <summary>
            /// Count of inventories
            /// </summary>
            public int UpdateCount = 1;

            /// <summary>
            /// EPC binary.
            /// </summary>
            public byte[] epc
            {
                get
                {
                    return mEpc;
                }
                set
                {
                    // Assigning a new EPC clears the cached hex string and hash code so they are
                    // rebuilt from the new bytes. Changing the array's contents in place does not
                    // clear them.
                    mEpc = value;
                    mEpcString = null;
                    mHashCached = false;
                }
            }

            /// <summary>
            /// IR sensor data.
            /// </summary>
            public byte[] irData
            {
                get
                {
                    return mIrData;
                }
            }

            /// <summary>
            /// Returns common name for the antenna this tag was heard on.
            /// If common name is not found, eg. "Antenna #1" is returned.
            /// </summary>
            /// <returns>Common antenna name.</returns>
            public string PhysicalAntenna
            {
                get
                {
                    try
                    {
                        // Any failure, including a null hApi, falls back to the generic name.
                        return hApi.NurAntennaIdToPhysicalAntenna(antennaId);
                    }
                    catch
                    {
                        return "Antenna #" + antennaId;
                    }
                }
            }

            private byte[] mEpc;
            private byte[] mIrData;
            private string mEpcString;

            private bool mHashCached;
            private int mHashCode;

            /// <summary>
            /// Defailt constructor.
            /// </summary>
            public Tag()
            {
            }

            /// <summary>
            /// Constructs a Tag instance for an API.
            /// </summary>
            /// <param name="api"></param>
            public Tag(NurApi api)
            {
                hApi = api;
            }

            /// <summary>
            /// Copy constructor
            /// </summary>
            /// <param name="src">Source tag instance from which values are copied.</param>
            public Tag(Tag src)
            {
                // The copy starts from a Tag with no EPC. CopyTagValues therefore always clones
                // the source EPC array, and the source's read-and-clear flags are used up.
                CopyTagValues(src);
            }

            /// <summary>
            /// Constructor from API and tag data stream.
            /// </summary>
            /// <param name="api">Api instance where this tag has been inventoried</param>
            /// <param name="tData">Tag data two copy values from.</param>
            public Tag(NurApi api, TagData tData)
            {
                hApi = api;
                timestamp = tData.timestamp;
                rssi = tData.rssi;
                scaledRssi = tData.scaledRssi;
                frequency = tData.freq;
                pc = tData.pc;
                channel = tData.channel;
                antennaId = tData.antennaId;
                xpc_w1 = 0;
                xpc_w2 = 0;
                // Only epcLen bytes are copied. The source buffer may be longer, but it must hold
                // at least epcLen bytes.
                this.epc = new byte[tData.epcLen];
                Array.Copy(tData.epc, this.epc, tData.epcLen);
                // This overload never carries IR data, and the XPC words are zeroed.
                mIrData = null;
            }

            /// <summary>
            /// Constructor from API and tag data stream.
            /// </summary>
            /// <param name="api">Api instance where this tag has been inventoried</param>
            /// <param name="tData">Tag data two copy values from.</param>
            public Tag(NurApi api, ref TagData tData)
                : this(api, tData)
            {
            }

            /// <summary>
            /// Constructor from API and tag data stream.
            /// </summary>
            /// <param name="api">Api instance where this tag has been inventoried</param>
            /// <param name="eData">Tag data two copy values from.</param>
            public Tag(NurApi api, TagDataEx eData)
            {
                hApi = api;
                timestamp = eData.timestamp;
                rssi = eData.rssi;
                scaledRssi = eData.scaledRssi;
                frequency = eData.freq;
                pc = eData.pc;
                channel = eData.channel;
                antennaId = eData.antennaId;
                xpc_w1 = eData.xpc_w1;
                xpc_w2 = eData.xpc_w2;
                this.epc = new byte[eData.epcLen];
                Array.Copy(eData.epc, this.epc, eData.epcLen);
                // With a dataLen of zero, irData stays null. It does not become an empty array.
                if (eData.dataLen > 0)
                {
                    mIrData = new byte[eData.dataLen];
                    Array.Copy(eData.irData, mIrData, eData.dataLen);
                }
            }

            /// <summary>
            /// Constructor from API and tag data stream.
            /// </summary>
            /// <param name="api">Api instance where this tag has been inventoried</param>
            /// <param name="dataEx">Tag data two copy values from.</param>
            public Tag(NurApi api, ref TagDataEx dataEx)
                : this(api, dataEx)
            {
            }

            /// <summary>
            /// Copys values from another tag instance.
            /// </summary>
            /// <param name="src">Source tag instance.</param>
            public void CopyTagValues(Tag src)
            {
                hApi = src.hApi;
                timestamp = src.timestamp;
                rssi = src.rssi;
                scaledRssi = src.scaledRssi;
                frequency = src.frequency;
                pc = src.pc;
                channel = src.channel;
                antennaId = src.antennaId;
                xpc_w1 = src.xpc_w1;
                xpc_w2 = src.xpc_w2;

                FirstSeenUtc = src.FirstSeenUtc;
                LastSeenUtc = src.LastSeenUtc;
                UpdateCount = src.UpdateCount;
                // Reading src.IsUpdated and src.IsAdded clears those flags on the source. After
                // copying, only this instance still reports them.
                IsUpdated = src.IsUpdated;
                IsAdded = src.IsAdded;

                // The EPC is cloned only when the bytes differ, which keeps the cached string and
                // hash when they match. MemCompare receives a null EPC on a fresh instance.
                if (!NurApi.MemCompare(this.epc, src.epc))
                {
                    this.epc = (byte[])src.epc.Clone();
                }

                if (src.irData != null)
                {
                    // A clone keeps the IR data independent of the source.
                    this.mIrData = (byte[])src.irData.Clone();
                }
                else
                {
                    mIrData = null;
                }

                // UserData is shared by reference, not copied.
                UserData = src.UserData;
            }

            /// <summary>
            /// Creates a copy of this object.
            /// </summary>
            /// <returns></returns>
            public object Clone()
            {
                return new Tag(this);
            }

            /// <summary>
            /// Compares tags for equil.
            /// </summary>
            /// <param name="left">Left tag.</param>
            /// <param name="right">Right tag.</param>
            /// <returns>True if tags are equal.</returns>
            public static bool operator ==(Tag left, Tag right)
            {
                // This also covers both sides being null, and avoids calling Compare on the same
                // instance.
                if (ReferenceEquals(left, right))
                {
                    return true;
                }

                // The casts to object avoid calling this operator again, which would recurse.
                if (((object)left == null) || ((object)right == null))
                {
                    return false;
                }
                return left.Compare(right);
            }

            /// <summary>
            /// Compares tags for not equal.
            /// </summary>
            /// <param name="left">Left tag.</param>
            /// <param name="right">Right tag.</param>
            /// <returns>True if tags are not equal.</returns>
            public static bool operator !=(Tag left, Tag right)
            {
                return !(left == right);
            }

            /// <summary>
            /// Compares tag to object.
            /// </summary>
            /// <param name="obj">Object to compare against</param>
            /// <returns>True if tag and object are of Tag type and have same EPC.</returns>
            public override bool Equals(object obj)
            {
                if (obj is Tag)
                {
                    Tag t = (Tag)obj;
                    // Equality looks only at the EPC bytes, as GetHashCode does.
                    return Compare(t);
                }
                return false;
            }

            public override string ToString()
            {
                return GetEpcString();
            }

            /// <summary>
            /// Calculates a hash code for this tag.
            /// </summary>
            /// <returns>Hash code for this tag.</returns>
            public override int GetHashCode()
            {
                // The lock is on the instance. Callers locking on the same Tag will contend with
                // this.
                lock (this)
                {
                    // The cache is cleared only through the epc setter.
                    if (mHashCached)
                    {
                        return mHashCode;
                    }

                    string str = GetEpcString();
                    mHashCode = str.GetHashCode();
                    mHashCached = true;
                    return mHashCode;
                }
            }

            /// <summary>
            /// Checks if base data is null
            /// </summary>
            /// <returns>Returns true if epc or NurApi instance are null.</returns>
            public bool IsNull()
            {
                return this.hApi == null || this.epc == null;
            }

            /// <summary>
            /// Compares tags for equal.
            /// </summary>
            /// <param name="t">Tag to compare against</param>
            /// <returns>True if tags are equal.</returns>
            public bool Compare(Tag t)
            {
                // This uses the overloaded == with a null right side, which returns false without
                // recursing.
                if (t == ((Tag)null))
                {
                    return false;
                }

                // Checking the lengths first skips the byte comparison for EPCs of different size.
                // A null EPC on either side throws.
                if (epc.Length != t.epc.Length)
                {
                    return false;
                }
                else
                {
                    return MemCompare(epc, t.epc);
                }
            }

            /// <summary>
            /// Returns tag EPC in string format.
            /// </summary>
            /// <returns>EPC string.</returns>
            public string GetEpcString()
            {
                // The hex string is built lazily, once per EPC assignment.
                if (mEpcString == null)
                {
                    mEpcString = BinToHexString(epc, "");
                }
                return mEpcString;
            }

            /// <summary>
            /// Gets IR sensor data string.
            /// </summary>
            /// <returns>IR sensor data string.</returns>
            public string GetDataString()
            {
                if (mIrData == null)
                {
                    return "";
                }
                return BinToHexString(mIrData, "");
            }

            /// <summary>
            /// Reads selected tag using current api instance.
            /// </summary>
            /// <param name="passwd">Tag password</param>
            /// <param name="secured">Indicates if Secured state is requested on command execution.</param>
            /// <param name="rdBank">Read bank</param>
            /// <param name="rdAddress">Read offset</param>
            /// <param name="rdByteCount">Read length in bytes</param>
            /// <returns>Read data.</returns>
            public byte[] ReadTag(UInt32 passwd, bool secured, byte rdBank, UInt32 rdAddress, Int32 rdByteCount)
            {
                return hApi.ReadTagByEPC(passwd, secured, epc, rdBank, rdAddress, rdByteCount);
            }

            /// <summary>
            /// Writes selected tag using current api instance.
            /// </summary>
            /// <param name="passwd">Tag password</param>
            /// <param name="secured">Indicates if Secured state is requested on command execution.</param>
            /// <param name="wrBank">Write bank</param>
            /// <param name="wrAddress">Write offset</param>
            /// <param name="wrBuffer">Write data source buffer</param>
            /// <param name="wrBufferPos">Write source buffer position.</param>
            /// <param name="wrBufferLen">Write byte count</param>
            public void WriteTag(UInt32 passwd, bool secured, byte wrBank, UInt32 wrAddress, byte[] wrBuffer, int wrBufferPos, int wrBufferLen)
            {
                hApi.WriteTagByEPC(passwd, secured, epc, wrBank, wrAddress, wrBuffer, wrBufferPos, wrBufferLen);
            }

            /// <summary>
            /// Writes selected tag using current api instance.
            /// </summary>
            /// <param name="passwd">Tag password</param>
            /// <param name="secured">Indicates if Secured state is requested on command execution.</param>
            /// <param name="wrBank">Write bank</param>
            /// <param name="wrAddress">Write offset</param>
            /// <param name="wrBuffer">Write data source buffer</param>
            public void WriteTag(UInt32 passwd, bool secured, byte wrBank, UInt32 wrAddress, byte[] wrBuffer)
            {
                hApi.WriteTagByEPC(passwd, secured, epc, wrBank, wrAddress, wrBuffer);
            }

            /// <summary>
            /// Writes EPC in a tag.
            /// </summary>
            /// <param name="passwd">Tag password.</param>
            /// <param name="secured">Indicates whether secured state is requested.</param>
            /// <param name="newEpcBuffer">New EPC id.</param>
            public void WriteEPC(UInt32 passwd, bool secured, byte[] newEpcBuffer)
            {
                // The current EPC is given as a select mask of epc.Length * 8 bits. For example, a
                // 12-byte EPC gives a 96-bit mask.
                hApi.WriteEPC(passwd, secured, 1, NUR_DC_RXLF80k, epc.Length * 8, epc, newEpcBuffer);
            }

            /// <summary>
            /// Inventory only this tag.
            /// </summary>
            /// <param name="rounds">Count of rounds</param>
            /// <param name="Q">Q performance</param>
            /// <param name="session">TagID session</param>
            public void Inventory(int rounds, int Q, int session)
            {
                // Clear current tag storrage
                hApi.ClearTagsEx();

                // Inventory selected
                var resp = hApi.InventorySelectByEPC(rounds, Q, session, false, this.epc);
                // Exactly one tag in memory counts as success. No tags, or several (such as other
                // tags matching the mask), both throw.
                if (resp.numTagsMem == 1)
                {
                    // Fetch tags
                    TagStorage storrage = hApi.FetchTags(true);
                    // The storage is locked so that the first tag's values can be copied without
                    // interference.
                    lock (storrage)
                    {
                        // Copying from the stored tag can replace this instance's hApi, UserData
                        // and counters, and clears the stored tag's read-and-clear flags.
                        CopyTagValues(storrage[0]);
                        LastSeenUtc = DateTime.UtcNow;
                    }
                }
                else
                {
                    throw new NurApiGeneralException("Tag not available", "Inventory",
                        "C:\\Users\\developer\\source\\repos\\SoltaLin.NurApi.Net\\SoltaLin.NurApi.Net\\Tag.cs", 550);
                }
            }

            /// <summary>
            /// Inventories this tag.
            /// </summary>
            public void Inventory()
            {
                // The defaults are 2 rounds, Q of 1 and session 0.
                Inventory(2, 1, 0);
            }

            /// <summary>
            /// Traces current tag.
            /// </summary>
            /// <param name="flags">Trace tag flags.</param>
            public TraceTagData TraceTag(int flags)
            {
                // Bit 0 is always forced on, whatever the caller passes.
                return hApi.TraceTagByEPC(epc, flags | 1);
            }

            /// <summary>
            /// Sets new valid access password for tag.
            /// </summary>
            /// <param name="passwd">Tag password</param>
            /// <param name="secured">Indicates if Secured state is requested on command execution.</param>
            /// <param name="newPasswd">New access password.</param>
            public void SetAccessPassword(UInt32 passwd, bool secured, UInt32 newPasswd)
            {
                hApi.SetAccessPasswordByEPC(passwd, secured, epc, newPasswd);
            }

            /// <summary>
            /// Gets tag access password.
            /// </summary>
            /// <param name="passwd">Valid old tag access password.</param>
            /// <param name="secured">Indicates if Secured state is requested on command execution.</param>
            /// <returns>Tag access password.</returns>
            public UInt32 GetAccessPassword(UInt32 passwd, bool secured)
            {
                return hApi.GetAccessPasswordByEPC(passwd, secured, epc);
            }

            /// <summary>
            /// Sets new valid kill password for tag.
            /// </summary>
            /// <param name="passwd">Tag password</param>
            /// <param name="secured">Indicates if Secured state is requested on command execution.</param>
            /// <param name="newPasswd">New kill password.</param>
            public void SetKillPassword(UInt32 passwd, bool secured, UInt32 newPasswd)
            {
                hApi.SetKillPasswordByEPC(passwd, secured, epc, newPasswd);
            }

            /// <summary>
            /// Gets tag kill password.
            /// </summary>
            /// <param name="passwd">Valid old tag kill password.</param>
            /// <param name="secured">Indicates if Secured state is requested on command execution.</param>
            /// <returns>Tag kill password.</returns>
            public UInt32 GetKillPassword(UInt32 passwd, bool secured)
            {
                return hApi.GetKillPasswordByEPC(passwd, secured, epc);
            }

            /// <summary>
            /// Prepares a lock command for a tag updating it memory locks in the next inventory.
            /// Execution state of the command (i.e. was the command actually executed in a tag) 
            /// can be read from the field respFlags in tag data stream
            /// </summary>
            /// <param name="passwd">Tag password.</param>
            /// <param name="memoryMask">Memory mask that consists of bit odd bit pairs representing different memory fields.</param>
            /// <param name="action">Locking action.</param>
            public void SetLock(UInt32 passwd, UInt32 memoryMask, UInt32 action)
            {
                hApi.SetLockByEPC(passwd, epc, memoryMask, action);
            }

            /// <summary>
            /// Locks a tag to open state.
            /// </summary>
            /// <param name="memoryMask">Memory mask that consists of bit odd bit pairs representing different memory fields.</param>
            /// <param name="action">Locking action.</param>
            public void OpenStateLock(UInt32 memoryMask, UInt32 action)
            {
                hApi.OpenStateLockByEPC(epc, memoryMask, action);
            }

            /// <summary>
            /// Prepares a lock command for a tag updating it memory locks in the next inventory using raw command. Raw
            /// command allows accurate control over lock mask and action values. The mask of affected fields is contructed
            /// by adding together the affected fields (any combination):
            /// - NUR_GEN2_LOCK_MASK_PWD_RD
            /// - NUR_GEN2_LOCK_MASK_PWD_WR
            /// - NUR_GEN2_LOCK_MASK_EPC_WR
            /// - NUR_GEN2_LOCK_MASK_TID_WR
            /// - NUR_GEN2_LOCK_MASK_USR_RD
            /// - NUR_GEN2_LOCK_MASK_USR_WR
            /// - NUR_GEN2_LOCK_MASK_MASTER_WR
            /// - NUR_GEN2_LOCK_MASK_ACCESS_WR
            /// - NUR_GEN2_LOCK_MASK_KILL_WR
            /// To achieve mask value support for different lock actions (READ, WRITE, etc) the previous
            /// values should be added to corresponding lock mask thresholds. The available actions are:
            /// - NUR_LOCK_THRESHOLD_READ_OPEN
            /// - NUR_LOCK_THRESHOLD_WRITE_OPEN
            /// - NUR_LOCK_THRESHOLD_READ_SECURED
            /// - NUR_LOCK_THRESHOLD_WRITE_SECURED
            /// - NUR_LOCK_THRESHOLD_READ_PERMAOPEN
            /// - NUR_LOCK_THRESHOLD_WRITE_PERMAOPEN
            /// - NUR_LOCK_THRESHOLD_READ_PERMASECURED
            /// - NUR_LOCK_THRESHOLD_WRITE_PERMASECURED
            /// The Action parameter is normally constructed by adding the NUR_GEN2_LOCK_ACTION_LOCK flag with
            /// the bitmask of maks and threshold values.
            /// </summary>
            /// <param name="lockMask">Bitmask for defining lock fields.</param>
            /// <param name="lockAction">Tag Lock action.</param>
            public void OpenStateLockRaw(UInt32 lockMask, UInt32 lockAction)
            {
                hApi.OpenStateLockRaw(1, NUR_DC_RXLF80k, epc, epc.Length * 8, lockMask, lockAction);
            }

            /// <summary>
            /// Kills tag. Prepares a kill command for a tag executing it in the next inventory. Execution state
            /// of the command (i.e. was the command actually executed in a tag) can be read from the field
            /// respFlags in tag data stream.
            /// </summary>
            /// <param name="passwd">Tag kill password.</param>
            public void KillTag(UInt32 passwd)
            {
                hApi.KillTagByEPC(passwd, epc);
            }

            /// <summary>
            /// Erases a block from a tag memory.
            /// </summary>
            /// <param name="erBank">Memory bank to be erased. Valid options are NUR_DC_GEN2_BANK_EPC, NUR_DC_GEN2_BANK_TID and NUR_DC_GEN2_BANK_USER.</param>
            /// <param name="erAddress">Address of data to be erased.</param>
            /// <param name="erWords">Amount of words which are erased.</param>
            public void BlockErase(byte erBank, UInt32 erAddress, byte erWords)
            {
                // This overload passes password 0 with secured false. The other overload always
                // requests the secured state.
                hApi.EraseTagByEPC(0, false, epc, erBank, erAddress, erWords);
            }

            /// <summary>
            /// Erases a block of data from a tag memory.
            /// </summary>
            /// <param name="passwd">Tag password.</param>
            /// <param name="erBank">Memory bank to be erased. Valid options are NUR_DC_GEN2_BANK_EPC, NUR_DC_GEN2_BANK_TID and NUR_DC_GEN2_BANK_USER.</param>
            /// <param name="erAddress">Address of data to be erased.</param>
            /// <param name="erWords">Amount of words which are erased.</param>
            public void BlockErase(UInt32 passwd, byte erBank, UInt32 erAddress, byte erWords)
            {
                hApi.EraseTagByEPC(passwd, true, epc, erBank, erAddress, erWords);
            }

            /// <summary>
            /// Writes a block to a tag memory.
            /// </summary>
            /// <param name="passwd">Tag password.</param>
            /// <param name="bank">Memory bank where the data is written. Valid options are NUR_DC_GEN2_BANK_EPC, NUR_DC_GEN2_BANK_TID and NUR_DC_GEN2_BANK_USER.</param>
            /// <param name="wrAddress">Address on which the data is written.</param>
            /// <param name="wrData">Data to be written.</param>
            /// <param name="blSize">Size of data to be written.</param>
            public void BlockWrite(UInt32 passwd, byte bank, UInt32 wrAddress, byte[] wrData, byte blSize)
            {
                hApi.BlockWriteByEPC(passwd, true, epc, bank, wrAddress, wrData, blSize);
            }

            /// <summary>
            /// Writes a block to a tag memory.
            /// </summary>
            /// <param name="bank">Memory bank where the data is written. Valid options are NUR_DC_GEN2_BANK_EPC, NUR_DC_GEN2_BANK_TID and NUR_DC_GEN2_BANK_USER.</param>
            /// <param name="wrAddress">Address on which the data is written.</param>
            /// <param name="wrData">Data to be written.</param>
            /// <param name="blSize">Size of data to be written.</param>
            public void BlockWrite(byte bank, UInt32 wrAddress, byte[] wrData, byte blSize)
            {
                // This is the unsecured form with password 0. The overload that takes a password
                // always passes secured as true.
                hApi.BlockWriteByEPC(0, false, epc, bank, wrAddress, wrData, blSize);
            }

            /// <summary>
            /// Reads a permalock status from a tag.
            /// </summary>
            /// <param name="password">Tag password.</param>
            /// <param name="secured">Indicates if Secured state is requested on command execution.</param>
            /// <param name="bank">Tag bank.</param>
            /// <param name="addr">Start address.</param>
            /// <param name="range">Read length.</param>
            /// <returns>Permalock status.</returns>
            public ushort[] ReadPermalock(UInt32 password, bool secured, UInt32 bank, UInt32 addr, UInt32 range)
            {
                return hApi.ReadPermalockByEPC(password, secured, epc, bank, addr, range);
            }

            /// <summary>
            /// Sets permanent software locks to a tag.
            /// </summary>
            /// <param name="password">Tag password.</param>
            /// <param name="secured">Indicates if Secured state is requested on command execution.</param>
            /// <param name="bank">Tag bank.</param>
            /// <param name="addr">Start address.</param>
            /// <param name="range">Lock length.</param>
            /// <param name="lockMask">Lock states.</param>
            public void BlockPermalock(uint password, bool secured, uint bank, uint addr, uint range, ushort[] lockMask)
            {
                hApi.BlockPermalockByEPC(password, secured, epc, bank, addr, range, lockMask);
            }

            /// <summary>
            /// Sets Untraceable to a tag, including all (or selection) of optional mode extensions.
            /// </summary>
            /// <param name="password">Tag password.</param>
            /// <param name="utrParam">Untraceable parameters.</param>
            public void Gen2v2Untraceable(UInt32 password, UntraceableParam utrParam)
            {
                hApi.Gen2v2UntraceableByEPC(password, epc, utrParam);
            }

            /// <summary>
            /// Performs a defensive authentication to a tag.
            /// </summary>
            /// <param name="authParam">Authentication parameters.</param>
            /// <returns>Response parameters.</returns>
            public AuthenticateResp Gen2v2Authenticate(AuthenticateParam authParam)
            {
                return hApi.Gen2v2AuthenticateByEPC(epc, authParam);
            }

            /// <summary>
            /// Reads User memory buffer in bits from a tag.
            /// </summary>
            /// <param name="secured">Indicates if Secured state is requested on command execution.</param>
            /// <param name="password">Tag password.</param>
            /// <param name="bitAddress">Bit address of the user memory to be read.</param>
            /// <param name="bitCount">Amount of bits to be read.</param>
            /// <returns>V2 read buffer response.</returns>
            public V2ReadBufferResp Gen2v2ReadBuffer(bool secured, UInt32 password, ushort bitAddress, ushort bitCount)
            {
                return hApi.Gen2v2ReadBufferByEPC(secured, password, epc, bitAddress, bitCount);
            }
        }

        /// <summary>
        /// This class acts as a storage of tags.
        /// It helps to store tags in a easier manner.
        /// </summary>
        public partial class TagStorage : IEnumerable<Tag>
        {
            /// <summary>
            /// These are lazy snapshots keyed by the EPC array reference. Byte-array keys compare
            /// by reference in a Dictionary unless a comparer is supplied, and no comparer is given
            /// here.
            /// </summary>
            private Dictionary<byte[], Tag> mUpdatedTagList;
            private Dictionary<byte[], Tag> mAddedTagList;
            public Dictionary<byte[], Tag> GetUpdatedTags()
            {
                lock (this)
                {
                    // On first use the snapshot is built by reading IsUpdated on each tag, which
                    // clears those flags. After that, it is kept current only by the Add methods.
                    if (mUpdatedTagList == null)
                    {
                        mUpdatedTagList = new Dictionary<byte[], Tag>();
                        // This reads mTagList, which is declared outside this file.
                        foreach (Tag t in mTagList)
                        {
                            if (t.IsUpdated)
                            {
                                mUpdatedTagList[t.epc] = t;
                            }
                        }
                    }
                    return mUpdatedTagList;
                }
            }

            public Dictionary<byte[], Tag> GetAddedTags()
            {
                lock (this)
                {
                    if (mAddedTagList == null)
                    {
                        // This has the same read-and-clear effect as GetUpdatedTags, but on each
                        // tag's IsAdded flag.
                        mAddedTagList = new Dictionary<byte[], Tag>();
                        foreach (Tag t in mTagList)
                        {
                            if (t.IsAdded)
                            {
                                mAddedTagList[t.epc] = t;
                            }
                        }
                    }
                    return mAddedTagList;
                }
            }

            public void Clear()
            {
                lock (this)
                {
                    // The list, the index dictionary and both snapshots are cleared together so
                    // that no stale indexes remain. The snapshots are emptied rather than set to
                    // null, so they stay active afterwards.
                    mTagList.Clear();
                    mTagDict.Clear();
                    if (mUpdatedTagList != null) 
                    {
                        mUpdatedTagList.Clear();
                    }
                    if (mAddedTagList != null)
                    {
                        mAddedTagList.Clear();
                    }
                }
            }

            public int Count
            {
                get
                {
                    // This is read without the lock.
                    return mTagList.Count;
                }
            }

            public Tag this[int i]
            {
                get
                {
                    return mTagList[i];
                }
            }

            public Tag this[byte[] epc]
            {
                get
                {
                    return GetTag(epc);
                }
            }

            /// <summary>
            /// This looks up mTagDict without taking the lock. Whether an equal-content array is
            /// found depends on the comparer mTagDict was created with.
            /// </summary>
            public bool TryGetTag(byte[] epc, out Tag tag)
            {
                TagContainer c;
                if (mTagDict.TryGetValue(epc, out c))
                {
                    tag = c.tag;
                    return true;
                }
                tag = null;
                return false;
            }

            public Tag GetTag(string epcStr)
            {
                return GetTag(HexStringToBin(epcStr));
            }

            public Tag GetTag(byte[] epc)
            {
                TagContainer c;
                if (mTagDict.TryGetValue(epc, out c))
                {
                    return c.tag;
                }
                return null;
            }

            public bool HasTag(byte[] epc)
            {
                return GetTag(epc) != (Tag)null;
            }

            public bool HasTag(string epcStr)
            {
                return GetTag(epcStr) != (Tag)null;
            }

            public bool HasTag(Tag tag)
            {
                return HasTag(tag.epc);
            }

            public int Copy(TagStorage srcStorage)
            {
                int added = 0;
                lock (this)
                {
                    // Each source tag is passed to AddTag and counted only when it is new. The
                    // source storage itself is not locked here.
                    foreach (Tag t in srcStorage)
                    {
                        if (AddTag(t)) added++;
                    }
                }
                return added;
            }

            public bool AddTag(Tag tag)
            {
                Tag storedTag;
                return AddTag(tag, out storedTag);

            }

            public bool AddTag(Tag tag, out Tag storedTag)
            {
                lock (this)
                {
                    Tag t;
                    // For a known EPC, only the radio fields are refreshed. EPC, IR data, UserData
                    // and FirstSeenUtc stay as they were. The return value is false.
                    if (TryGetTag(tag.epc, out t))
                    {
                        t.antennaId = tag.antennaId;
                        t.channel = tag.channel;
                        t.frequency = tag.frequency;
                        t.pc = tag.pc;
                        t.rssi = tag.rssi;
                        t.scaledRssi = tag.scaledRssi;
                        t.timestamp = tag.timestamp;
                        t.xpc_w1 = tag.xpc_w1;
                        t.xpc_w2 = tag.xpc_w2;
                        t.IsUpdated = true;
                        t.UpdateCount += 1;
                        t.LastSeenUtc = DateTime.UtcNow;
                        if (mUpdatedTagList != null)
                        {
                            mUpdatedTagList[t.epc] = t;
                        }
                        storedTag = t;
                        return false;
                    }
                    else
                    {
                        // A new tag is stored as a copy, so later changes to the caller's object
                        // do not reach the storage. Its index is its position at the end of the
                        // list.
                        Tag newTag = new Tag(tag);
                        int index = mTagList.Count;
                        mTagList.Add(newTag);
                        // Add throws if the dictionary already holds an equal key. TryGetTag above
                        // normally rules that out.
                        mTagDict.Add(newTag.epc, new TagContainer() { tag = newTag, index = index });
                        newTag.IsAdded = true;
                        if (mAddedTagList != null)
                        {
                            mAddedTagList[newTag.epc] = newTag;
                        }
                        storedTag = newTag;
                        return true;
                    }
                }
            }

            public bool AddOrUpdateTag(NurApi api, TagDataEx tagData, out Tag storedTag)
            {
                lock (this)
                {
                    Tag t;
                    // The key is tagData.epc as it is. A new tag stores its own copy of the bytes,
                    // so later lookups by that same buffer depend on the dictionary's comparer.
                    byte[] epc = tagData.epc;
                    if (TryGetTag(epc, out t))
                    {
                        t.antennaId = tagData.antennaId;
                        t.channel = tagData.channel;
                        t.frequency = tagData.freq;
                        t.rssi = tagData.rssi;
                        t.pc = tagData.pc;
                        t.scaledRssi = tagData.scaledRssi;
                        t.timestamp = tagData.timestamp;
                        t.xpc_w1 = tagData.xpc_w1;
                        t.xpc_w2 = tagData.xpc_w2;
                        t.IsUpdated = true;
                        t.UpdateCount += 1;
                        t.LastSeenUtc = DateTime.UtcNow;
                        if (mUpdatedTagList != null)
                        {
                            mUpdatedTagList[t.epc] = t;
                        }
                        storedTag = t;
                        return false;
                    }
                    else
                    {
                        // The new Tag copies only epcLen bytes of the EPC, plus any IR data.
                        Tag newTag = new Tag(api, tagData);
                        int index = mTagList.Count;
                        mTagList.Add(newTag);
                        mTagDict.Add(newTag.epc, new TagContainer() { tag = newTag, index = index });
                        newTag.IsAdded = true;
                        if (mAddedTagList != null)
                        {
                            mAddedTagList[newTag.epc] = newTag;
                        }
                        storedTag = newTag;
                        return true;
                    }
                }
            }

            public int IndexOf(string epc)
            {
                return IndexOf(HexStringToBin(epc));
            }

            public int IndexOf(byte[] epc)
            {
                lock (this)
                {
                    TagContainer i;

                    // An unknown EPC returns -1. Remove(int) treats that as a no-op.
                    if (!mTagDict.TryGetValue(epc, out i))
                    {
                        return -1;
                    }
                    return i.index;
                }
            }

            public bool Remove(string epc)
            {
                return Remove(HexStringToBin(epc));
            }

            public bool Remove(byte[] epc)
            {
                // A null EPC returns false before the dictionary lookup, which would throw on a
                // null key.
                if (epc == null)
                {
                    return false;
                }

                // Taking the lock here makes the lookup and the removal one step. The nested locks
                // are re-entrant for the same thread.
                lock (this)
                {
                    return Remove(IndexOf(epc));
                }
            }

            public bool Remove(int index)
            {
                lock (this)
                {
                    if (index >= 0 && index < mTagList.Count)
                    {
                        // The entry is removed from the dictionary before RemoveAt, while
                        // mTagList[index] still refers to the removed tag.
                        mTagDict.Remove(mTagList[index].epc);
                        mTagList.RemoveAt(index);
                        // Every later tag moves down by one, so its stored index is rewritten.
                        // Removing near the start costs time proportional to the list length.
                        for (int i = index; i < mTagList.Count; i++)
                        {
                            mTagDict[mTagList[i].epc] = new TagContainer() { tag = mTagList[i], index = i };
                        }
                        return true;

                    }
                }
                return false;
            }

            /// <summary>
            /// Returns 1 when the tag data adds a new tag and 0 when it updates an existing one, so
            /// the results can be summed to count new tags.
            /// </summary>
            private static int DefaultParseIdBufferCB(NurApi api, TagStorage tagStorage, TagDataEx tagData)
            {
                Tag t;
                if (tagStorage.AddOrUpdateTag(api, tagData, out t))
                {
                    return 1;
                }
                return 0;
            }
        }
    }
}
