/*
 * Low, Nominal and High are 0, 1 and 2, rising in name order.
 */
namespace NurApiDotNet
{
    public enum RxSensitivity
    {
        Low = 0,
        Nominal = 1,
        High = 2,
    }
}
