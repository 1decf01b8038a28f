/*
 * Notification codes count up from NUR_NOTIFY_BOOT at 0x80, and each member without a value adds
 * one, so IOCHANGE is 129 and BLE_ACCESSORY is 144.
 */
namespace NurApiDotNet.Commands
{
    public enum CMD_NOTIFY
    {
            // This is actually 128 So that notifications don't use command indexes
            NUR_NOTIFY_BOOT = 0x80,
            NUR_NOTIFY_IOCHANGE,
            NUR_NOTIFY_INVENTORY,
        NUR_NOTIFY_TT_INVENTORY,
            NUR_NOTIFY_TRACETAG,
            NUR_NOTIFY_TRIGGERREAD,
            NUR_NOTIFY_HOPEVENT,
        NUR_NOTIFY_DEBUGMSG,
            NUR_NOTIFY_INVENTORYEX,
        NUR_NOTIFY_NXPALARM,
            NUR_NOTIFY_EPCENUM,
            NUR_NOTIFY_EXTIN,
            NUR_NOTIFY_GENERAL,
            NUR_NOTIFY_AUTOTUNE,
            NUR_NOTIFY_WLAN_SEARCH,
            NUR_NOTIFY_DIAG,
            NUR_NOTIFY_BLE_ACCESSORY,

        /// <summary>
        /// Set explicitly to 145, one above BLE_ACCESSORY; a notification added just before this
        /// line would also get 145 unless this value is raised.
        /// </summary>
        NUR_NOTIFY_LAST = 145,
    }
}
