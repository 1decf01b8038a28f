using System.Threading;

namespace NurApiDotNet.Commands
{
    /// <summary>
    /// Command whose Execute returns its parsed response.
    /// </summary>
    /// <typeparam name="T">Response type.</typeparam>
    public abstract class NurCmdWithResp<T> : NurCmd
    {
        protected NurCmdWithResp(int cmd) : base(cmd)
        {
        }

        protected NurCmdWithResp(int cmd, int flags, int payloadSize) : base(cmd, flags, payloadSize)
        {
        }

        /// <summary>
        /// Response parsed from the last reply.
        /// </summary>
        public abstract T GetResponse();

        /// <summary>
        /// Sends the command and returns its response.
        /// </summary>
        public new T Execute(NurApi api, CancellationTokenSource ct = null)
        {
            base.Execute(api, ct);
            return GetResponse();
        }
    }
}
