/*
 * Numbers User, Factory and Override as 0, 1 and 2.
 */
namespace NurApiDotNet
{
    public enum TuneRevertType
    {
        User = 0,
        Factory = 1,
        Override = 2,
    }
}
