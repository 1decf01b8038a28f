/*
 * Value 1 is unused: All is 0, NotSL is 2 and SL is 3.
 */
namespace NurApiDotNet
{
    public enum InventorySelectState
    {
        All = 0,
        NotSL = 2,
        SL = 3,
    }
}
