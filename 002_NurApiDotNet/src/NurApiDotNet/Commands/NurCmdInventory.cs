/*
 * Runs a plain inventory and parses its tag-count summary. The parameterless constructor sends an
 * empty payload. The other sends Q, session and rounds as three bytes, after checking that Q is
 * 0–15 and session is 0–3. The reply fills one InventoryResponse, which GetResponse returns.
 */
using NurApiDotNet.Exceptions;

namespace NurApiDotNet.Commands
{
    public class NurCmdInventory : NurCmdWithResp<NurApi.InventoryResponse>
    {
        public const int CMD = 0x31;
		/// <summary>
		/// Uses the per-command timeout when one is set, else the owner's long communication
		/// timeout.
		/// </summary>
		public override int GetTimeout()
		{
			if (timeout.HasValue == false)
			{
                return mOwner.CommLongTimeoutMilliSec;
			}
			return timeout.Value;
		}

		int mQ;
        int mSession;
        int mRounds;
        bool mParams;
        NurApi.InventoryResponse mResp = new NurApi.InventoryResponse();

        public NurCmdInventory() : 
            base(CMD)
        {
            // With mParams true, SerializePayload writes nothing.
            mParams = true;
        }

        public NurCmdInventory(int Q, int session, int rounds) : 
            base(CMD, 0, 3)
        {
            if (Q < 0 || Q > 15 || session < 0 || session > 3)
            {
                throw new NurApiInvalidParameterException("Invalid Q or session");
            }
            mQ = Q;
            mSession = session;
            mRounds = rounds;
        }

        public override NurApi.InventoryResponse GetResponse()
        {
            return mResp;
        }

        public override int SerializePayload(byte[] data, int offset)
        {
            if (mParams)
            {
                return 0;
            }

            int startOffset = offset;
            offset += PacketByte(data, offset, mQ);
            offset += PacketByte(data, offset, mSession);
            offset += PacketByte(data, offset, mRounds);

            return offset - startOffset;
        }

        /// <summary>
        /// Status 32 is turned into success before the check. Any other non-zero status leaves
        /// mResp at its defaults. On success the 8-byte layout is: found word, in-memory word,
        /// rounds byte, collisions word, Q byte.
        /// </summary>
        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status == 32)
            {
                // Possibly responded too fast, early response
                status = 0;
            }

            if (status != 0)
            {
                return;
            }

            mResp.numTagsFound = NurPacket.BytesToWord(data, offset);
            offset += 2;
            mResp.numTagsMem = NurPacket.BytesToWord(data, offset);
            offset += 2;
            mResp.roundsDone = NurPacket.BytesToByte(data, offset++);
            mResp.collisions = NurPacket.BytesToWord(data, offset);
            offset += 2;

            mResp.Q = NurPacket.BytesToByte(data, offset);
        }
    }


}
