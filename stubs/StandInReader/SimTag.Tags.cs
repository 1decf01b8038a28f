// Stand-in reader (not part of the product): what an inventory reads of a simulated tag.
namespace StandIn
{
    public partial class SimTag
    {
        /// <summary>
        /// RSSI scaled to 0-100 %: -90 dBm and below give 0, -30 dBm and above 100.
        /// </summary>
        public int ScaledRssi
        {
            get
            {
                int scaled = (Rssi + 90) * 100 / 60;
                return scaled < 0 ? 0 : (scaled > 100 ? 100 : scaled);
            }
        }

        /// <summary>
        /// PC word of the EPC bank (word 1).
        /// </summary>
        public int Pc
        {
            get { return (Banks[1][2] << 8) | Banks[1][3]; }
        }
    }
}
