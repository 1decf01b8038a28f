/*
 * The values are separate bits, so levels combine into a mask; ERROR|DATA is 10.
 */
namespace NurApiDotNet
{
    public enum LogLevel
    {
        VERBOSE = 1,
        ERROR = 2,
        USER = 4,
        DATA = 8,
    }
}
