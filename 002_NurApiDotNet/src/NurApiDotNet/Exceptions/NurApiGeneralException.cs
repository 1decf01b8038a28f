namespace NurApiDotNet.Exceptions
{
    /// <summary>
    /// General error raised by the API helpers, such as a failed cipher operation.
    /// </summary>
    public class NurApiGeneralException : NurApiException
    {
        /// <summary>
        /// Creates an exception for a failure in the given method.
        /// </summary>
        /// <param name="msg">Error message.</param>
        /// <param name="method">Method where the error was raised.</param>
        /// <param name="file">Source file of that method.</param>
        /// <param name="line">Source line of that method.</param>
        public NurApiGeneralException(string msg, string method, string file, int line)
            : base(msg, method, file, line)
        {
        }
    }
}
