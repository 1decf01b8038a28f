/*
 * Numbers Robust, Nominal and HighSpeed as 0, 1 and 2.
 */
namespace NurApiDotNet
{
    public enum RfProfile
    {
        Robust = 0,
        Nominal = 1,
        HighSpeed = 2,
    }
}
