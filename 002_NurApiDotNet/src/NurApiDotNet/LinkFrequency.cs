/*
 * Each value equals the number in its name, so Freq160000 is 160000; None is 0.
 */
namespace NurApiDotNet
{
    public enum LinkFrequency
    {
        None = 0,
        Freq40000 = 40000,
        Freq80000 = 80000,
        Freq160000 = 160000,
        Freq256000 = 256000,
        Freq320000 = 320000,
        Freq640000 = 640000,
    }
}
