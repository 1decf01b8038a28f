/*
 * Values run opposite to the number in each name: Level27 is 0 and Level8 is 19, so a larger value
 * means a lower level.
 */
namespace NurApiDotNet
{
    public enum TxLevel
    {
        Level27 = 0,
        Level26 = 1,
        Level25 = 2,
        Level24 = 3,
        Level23 = 4,
        Level22 = 5,
        Level21 = 6,
        Level20 = 7,
        Level19 = 8,
        Level18 = 9,
        Level17 = 10,
        Level16 = 11,
        Level15 = 12,
        Level14 = 13,
        Level13 = 14,
        Level12 = 15,
        Level11 = 16,
        Level10 = 17,
        Level9 = 18,
        Level8 = 19,
        /// <summary>
        /// Max and Min alias Level27 (0) and Level8 (19), so Max is the smaller integer.
        /// </summary>
        Max = Level27,
        Min = Level8,
    }
}
