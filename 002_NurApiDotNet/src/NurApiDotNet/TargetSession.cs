/*
 * S0 to S3 map to 0 to 3, and SL follows as 4.
 */
namespace NurApiDotNet
{
    public enum TargetSession
    {
        S0 = 0,
        S1 = 1,
        S2 = 2,
        S3 = 3,
        SL = 4,
    }
}
