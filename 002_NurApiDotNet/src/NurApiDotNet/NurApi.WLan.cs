namespace NurApiDotNet
{
    public partial class NurApi
    {
        /// <summary>
        /// Custom command codes carried by NurCmdCustom.
        /// </summary>
        public enum NUR_CUSTOMCMD_CODES
        {
            /// <summary>First application command; its data goes to an application module, chosen by the data's first byte.</summary>
            NUR_CUSTOMCMD_APP1 = 0x01,
        }

        /// <summary>
        /// WLAN module commands, sent as NUR_CUSTOMCMD_APP1 data: FCAPP_CUSTOM_WLAN_CID first, then
        /// one of the FCAPP_CUSTOM_WLAN_* subcommands and its parameters.
        /// </summary>
        public enum WLanCommands
        {
            /// <summary>Id of the WLAN module among the application modules (first data byte).</summary>
            FCAPP_CUSTOM_WLAN_CID = 0x20,
            /// <summary>Radio power on (1) or off (0).</summary>
            FCAPP_CUSTOM_WLAN_ENABLE = 0x01,
            /// <summary>Scan on (1) or off (0).</summary>
            FCAPP_CUSTOM_WLAN_SCAN_ENABLE = 0x02,
            /// <summary>Status query; answers the WLanStatus layout.</summary>
            FCAPP_CUSTOM_WLAN_STATUS = 0x03,
            /// <summary>Profile query by index 1-7; answers the WLanProfile layout.</summary>
            FCAPP_CUSTOM_WLAN_LISTPROFILE = 0x04,
            /// <summary>Adds a profile: SSID, security type, key and priority.</summary>
            FCAPP_CUSTOM_WLAN_ADDPROFILE = 0x05,
            /// <summary>Adds an enterprise profile: SSID, key, user, anonymous user, EAP method and priority.</summary>
            FCAPP_CUSTOM_WLAN_ADDENTERPRISEPROFILE = 0x06,
            /// <summary>Removes the profile of an index 1-7, or all of them with 0.</summary>
            FCAPP_CUSTOM_WLAN_REMOVEPROFILE = 0x07,
            /// <summary>Opens a file for writing by name.</summary>
            FCAPP_CUSTOM_WLAN_FILEWRITE_BEGIN = 0x08,
            /// <summary>Next data segment (at most 512 bytes) of the open file.</summary>
            FCAPP_CUSTOM_WLAN_FILEWRITE_SEGMENT = 0x09,
            /// <summary>Closes the open file; carries the CRC the reader checks the data against.</summary>
            FCAPP_CUSTOM_WLAN_FILEWRITE_END = 0x0A,
            /// <summary>Removes a file by name.</summary>
            FCAPP_CUSTOM_WLAN_FILEREMOVE = 0x0B,
        }

        /// <summary>
        /// EAP methods of a WLAN enterprise profile.
        /// </summary>
        public enum WLAN_EAP_METHOD
        {
            /// <summary>EAP-TLS.</summary>
            TLS = 0,
            /// <summary>EAP-TTLS with TLS inside.</summary>
            TTLS_TLS = 1,
            /// <summary>EAP-TTLS with MSCHAPv2 inside.</summary>
            TTLS_MSCHAPv2 = 2,
            /// <summary>EAP-TTLS with a pre-shared key inside.</summary>
            TTLS_PSK = 3,
            /// <summary>PEAP version 0 with TLS inside.</summary>
            PEAP0_TLS = 4,
            /// <summary>PEAP version 0 with MSCHAPv2 inside.</summary>
            PEAP0_MSCHAPv2 = 5,
            /// <summary>PEAP version 0 with a pre-shared key inside.</summary>
            PEAP0_PSK = 6,
            /// <summary>PEAP version 1 with TLS inside.</summary>
            PEAP1_TLS = 7,
            /// <summary>PEAP version 1 with a pre-shared key inside.</summary>
            PEAP1_PSK = 8,
        }

        /// <summary>
        /// WLAN module status, as WLanGetStatus reads it.
        /// </summary>
        public class WLanStatus
        {
            /// <summary>WLAN state bits: 1 = radio on, 2 = scan on.</summary>
            public byte wlan_status;
            /// <summary>Role: 0 = station.</summary>
            public byte role;
            /// <summary>1 when connected to an access point.</summary>
            public byte wlan_connection_status;
            /// <summary>Number of stored profiles (0-7).</summary>
            public byte profile_count;
            /// <summary>Status of the last refused WLAN command; 0 when none was refused.</summary>
            public byte lasterror;
            /// <summary>Chip id.</summary>
            public byte ChipId;
            /// <summary>Firmware version, 16 chars with zero padding.</summary>
            public char[] FwVersion;
            /// <summary>PHY version, 16 chars with zero padding.</summary>
            public char[] PhyVersion;
            /// <summary>Network processor version, 16 chars with zero padding.</summary>
            public char[] NwpVersion;
            /// <summary>Host driver version, 16 chars with zero padding.</summary>
            public char[] HostDrvVer;
            /// <summary>ROM version.</summary>
            public byte RomVersion;
            /// <summary>First byte of the IP address.</summary>
            public byte ip;
            /// <summary>First byte of the gateway IP address.</summary>
            public byte gwip;
            /// <summary>MAC address of the module.</summary>
            public byte[] mac;
            /// <summary>SSID of the module, 32 bytes with zero padding.</summary>
            public byte[] ssid;
            /// <summary>SSID of the connected access point, 32 bytes with zero padding.</summary>
            public byte[] connection_ssid;
            /// <summary>MAC address of the connected access point.</summary>
            public byte[] connection_mac;
            /// <summary>Scan interval in seconds.</summary>
            public byte scantime;
            /// <summary>RSSI of management frames.</summary>
            public byte rssi_mgmnt;
            /// <summary>RSSI of data and control frames.</summary>
            public byte rssi_datactrl;
        }

        /// <summary>
        /// Stored WLAN profile, as WLanGetProfile reads it.
        /// </summary>
        public class WLanProfile
        {
            /// <summary>Profile index (1-7).</summary>
            public byte index;
            /// <summary>SSID, 32 bytes with zero padding.</summary>
            public byte[] ssid;
            /// <summary>MAC address (BSSID) of the access point; zeros when not bound to one.</summary>
            public byte[] mac;
            /// <summary>Security type: 0 = open, 1 = WEP, 2 = WPA/WPA2 personal, 3 = enterprise.</summary>
            public byte secType;
            /// <summary>Security key, 32 bytes with zero padding.</summary>
            public byte[] secKey;
            /// <summary>Enterprise user name, 32 bytes with zero padding.</summary>
            public byte[] extUser;
            /// <summary>Enterprise anonymous user, 32 bytes with zero padding.</summary>
            public byte[] anonUser;
            /// <summary>Certificate index.</summary>
            public byte certIndex;
            /// <summary>EAP method (WLAN_EAP_METHOD) of an enterprise profile.</summary>
            public byte eapMethod;
            /// <summary>Connection priority (0-7).</summary>
            public byte priority;
        }
    }
}
