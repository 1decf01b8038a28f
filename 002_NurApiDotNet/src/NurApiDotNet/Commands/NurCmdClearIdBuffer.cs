namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Empties the reader's tag buffer.
    /// </summary>
    public class NurCmdClearIdBuffer : NurCmd
    {
        public const int CMD = 0x05;    /* NUR_CMD_CLEARIDBUF */

        public NurCmdClearIdBuffer() :
            base(CMD)
        {
        }
    }
}
