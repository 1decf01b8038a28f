/*
 * Builds command 10, which sends the architecture the caller requires and reads back the module's
 * actual architecture. Execute and ExecuteAsync hide the base versions so callers get the Response
 * directly. When the reply has status 5 but the architectures match, the code logs an error and
 * forces the status to success.
 */
using NurApiDotNet.Exceptions;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Confirm that module architecture hasn't changed.
    /// </summary>
    public class NurCmdMCUArch : NurCmd
    {
        public const int CMD = 10;

        private uint mRequiredArch;
        private Response mcuArch;

        public Response GetResponse()
        {
            return mcuArch;
        }

        /// <summary>
        /// Casts the executed command back to this type and returns its Response.
        /// </summary>
        public async new Task<Response> ExecuteAsync(NurApi api, CancellationTokenSource ct)
        {
            NurCmdMCUArch tmp = await base.ExecuteAsync(api, ct) as NurCmdMCUArch;
            return tmp.GetResponse();
        }

        public new Response Execute(NurApi api, CancellationTokenSource ct)
        {
            NurCmdMCUArch resp = base.Execute(api, ct) as NurCmdMCUArch;
            return resp.GetResponse();
        }

        public NurCmdMCUArch(uint requiredArch) : base(CMD, 0, 4)
        {
            mRequiredArch = requiredArch;
            // Created here, so GetResponse never returns null. actualArch stays 0 until a reply is
            // parsed.
            mcuArch = new Response();
        }

        public override int SerializePayload(byte[] data, int offset)
        {
            return NurPacket.PacketDword(data, offset, mRequiredArch);
        }

        public override void DeserializePayload(byte[] data, int offset, int dataLen)
        {
            if (status == NurApi.SUCCESS || status == 5)
            {
                mcuArch.actualArch = NurPacket.BytesToInt32(data, offset);
                // The status is overridden only when it is not success and the two values match
                // exactly.
                if ((uint)mcuArch.actualArch == mRequiredArch && status != NurApi.SUCCESS)
                {
                    mOwner.ELog(String.Format("NurApiConfirmMCUArch() amazing error, the architectures {0:8lX} 0x%d08lX (given) and {1:8X} 0x%d08lX (read) are identical!", mRequiredArch, mcuArch.actualArch));
                    status = NurApi.SUCCESS;
                }
            }
        }

        public class Response
        {
            public int actualArch;
        }
    }
}
