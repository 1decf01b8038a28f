/*
 * FM0 is 0, and M2, M4 and M8 take 1, 2 and 3.
 */
namespace NurApiDotNet
{
    public enum RxDecoding
    {
        FM0 = 0,
        M2 = 1,
        M4 = 2,
        M8 = 3,
    }
}
