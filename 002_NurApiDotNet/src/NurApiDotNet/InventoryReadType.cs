/*
 * EpcXTidAll (0x82) and XTidOnlyAll (0x83) are EpcXTid and XTidOnly with 0x80 added.
 */
namespace NurApiDotNet
{
    public enum InventoryReadType
    {
        NotSet = -1,
        EPCData = 0,
        DataOnly = 1,
        EpcXTid = 2,
        XTidOnly = 3,
        EpcXTidAll = 0x82,
        XTidOnlyAll = 0x83,
    }
}
