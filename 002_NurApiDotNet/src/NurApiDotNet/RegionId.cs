/*
 * Regions 0 to 19 are numbered consecutively, while Current (-1) and Custom (254) lie outside that
 * range.
 */
namespace NurApiDotNet
{
    public enum RegionId
    {
        Current = -1,
        EU = 0,
        FCC = 1,
        PRC = 2,
        Malaysia = 3,
        Brazil = 4,
        Australia = 5,
        NewZealand = 6,
        Japan250mW = 7,
        Japan500mW = 8,
        KoreaLBT = 9,
        India = 10,
        Russia = 11,
        Vietnam = 12,
        Singapore = 13,
        Thailand = 14,
        Philippines = 15,
        Morocco = 16,
        Peru = 17,
        Israel = 18,
        HongKong = 19,
        /// <summary>
        /// Last shares 19 with HongKong, so a region added after HongKong needs Last raised as
        /// well.
        /// </summary>
        Last = 19,
        Custom = 254,
    }
}
