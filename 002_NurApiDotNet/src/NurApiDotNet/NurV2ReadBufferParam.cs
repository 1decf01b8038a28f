namespace NurApiDotNet
{
    /// <summary>
    /// Parameters of the Gen2 version 2 ReadBuffer command: which bits of the tag's buffer to read.
    /// </summary>
    public class NurV2ReadBufferParam
    {
        /// <summary>
        /// Bit address of the first bit to read.
        /// </summary>
        public int bitAddress;

        /// <summary>
        /// Number of bits to read.
        /// </summary>
        public int bitCount;

        /// <summary>
        /// Tag reply timeout in milliseconds; 0 leaves it to the module.
        /// </summary>
        public int timeout;

        /// <param name="bitAddress">Bit address of the first bit to read.</param>
        /// <param name="bitCount">Number of bits to read.</param>
        public NurV2ReadBufferParam(int bitAddress, int bitCount)
        {
            this.bitAddress = bitAddress;
            this.bitCount = bitCount;
        }
    }
}
