namespace NurApiDotNet.Commands
{
    /// <summary>
    /// NUR specific nass commands
    /// </summary>
    public enum CMD_NASS
    { 
        /// <summary>
        /// Prefix for nass response
        /// </summary>
        NASS_DATA = 0xB0,
        /// <summary>
        /// Used for embedded value calculations
        /// </summary>
        NASS_LAST
    }
}
