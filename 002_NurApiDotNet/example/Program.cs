/*
 * Runs one reader session from start to end: connect, query mode, firmware and memory sizes, run
 * an inventory and list the fetched tags, then read, write and read back one tag's memory, and
 * disconnect. Each command object is built and then run with Execute against the same connected
 * NurApi, which the using block disposes at the end.
 */
using System;
using NurApiDotNet;
using NurApiDotNet.Commands;
using StandIn;

namespace NurApiExample
{
    /// <summary>
    /// Connects to a reader (here the stand-in reader of stubs/), prints its information, runs an
    /// inventory, reads and writes one tag's memory, and disconnects.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            using (NurApi api = new NurApi())
            {
                api.Connect(new StandInReader(), new Uri("standin://reader"));

                Console.WriteLine("Mode: " + new NurCmdGetMode().Execute(api));
                Console.WriteLine("FW info: " + new NurCmdGetFwInfo().Execute(api));
                NurApi.SystemInfo info = new NurCmdGetSystem().Execute(api);
                Console.WriteLine("Flash: {0} bytes, SRAM: {1} bytes, tag buffer: {2} bytes",
                    info.szFlash, info.szSram, info.szTagBuffer);

                NurApi.InventoryResponse inv = new NurCmdInventory(0, 0, 3).Execute(api);
                Console.WriteLine("Inventory: {0} tags found", inv.numTagsFound);
                NurApi.TagStorage tags = api.FetchTags(true);
                foreach (NurApi.Tag tag in tags)
                    Console.WriteLine("  EPC {0}  RSSI {1} dBm  {2}", tag.GetEpcString(), tag.rssi, tag.PhysicalAntenna);

                // Indexing the first tag requires the inventory to have found at least one.
                NurApi.Tag first = tags[0];
                Console.WriteLine("TID of {0}: {1}", first, NurApi.BinToHexString(first.ReadTag(0, false, 2, 0, 12), ""));
                first.WriteTag(0, false, 3, 0, new byte[] { 0xCA, 0xFE, 0xBE, 0xEF });
                // The read-back shows the bytes just written, separated by spaces, whereas the TID
                // is printed as one unbroken hex string.
                Console.WriteLine("USER words 0-1: " + NurApi.BinToHexString(first.ReadTag(0, false, 3, 0, 4), " "));

                api.Disconnect();
            }
        }
    }
}
