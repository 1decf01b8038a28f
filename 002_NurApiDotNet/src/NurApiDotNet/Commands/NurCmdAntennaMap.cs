using System.Collections.Generic;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Reads the reader's antenna map: the physical antenna name of each antenna id.
    /// </summary>
    /// <remarks>
    /// The reply is the entry count, then per entry the antenna id, the name length and the ASCII
    /// name.
    /// </remarks>
    public class NurCmdAntennaMap : NurCmdWithResp<Dictionary<int, string>>
    {
        public const int CMD = 0x25;    /* NUR_CMD_ANTENNAMAP */

        private readonly Dictionary<int, string> mResp = new Dictionary<int, string>();

        public NurCmdAntennaMap() :
            base(CMD)
        {
        }

        public override Dictionary<int, string> GetResponse()
        {
            return mResp;
        }

        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status != NurApi.SUCCESS)
            {
                return;
            }
            int count = NurPacket.BytesToByte(data, offset++);
            for (int i = 0; i < count; i++)
            {
                int antennaId = NurPacket.BytesToByte(data, offset++);
                int nameLen = NurPacket.BytesToByte(data, offset++);
                mResp[antennaId] = NurPacket.BytesToString(data, offset, nameLen);
                offset += nameLen;
            }
        }
    }
}
