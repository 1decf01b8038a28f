/*
 * The handler signature takes a sender object and device discovery event arguments.
 */
namespace NurApiDotNet
{
    public delegate void NurDeviceDiscoveryCallback(object sender, NurDeviceDiscoveryEventArgs args);
}
