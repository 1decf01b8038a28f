/*
 * Connected is 0, so a default-initialised status reads as Connected.
 */
namespace NurApiDotNet
{
    public enum NurTransportStatus
    {
        Connected = 0,
        Disconnected = 1,
        Connecting = 2,
    }
}
