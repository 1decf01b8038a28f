/*
 * Numbers the inventory targets A, B and AB as 0, 1 and 2.
 */
namespace NurApiDotNet
{
    public enum InventoryTarget
    {
        A = 0,
        B = 1,
        AB = 2,
    }
}
