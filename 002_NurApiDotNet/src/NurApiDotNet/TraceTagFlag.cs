/*
 * Values 1, 2 and 8 are separate bits, 4 is unused, and None is 0.
 */
namespace NurApiDotNet
{
    public enum TraceTagFlag
    {
        None = 0,
        NoEPC = 1,
        StartContinuous = 2,
        StopContinuous = 8,
    }
}
