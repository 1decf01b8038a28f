/*
 * ASK is 0 and PRASK is 1, so default-initialised values read as ASK.
 */
namespace NurApiDotNet
{
    public enum TxModulation
    {
        ASK = 0,
        PRASK = 1,
    }
}
