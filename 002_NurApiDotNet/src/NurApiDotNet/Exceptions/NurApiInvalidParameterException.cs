namespace NurApiDotNet.Exceptions
{
    /// <summary>
    /// Raised before anything is sent when a parameter is out of its valid range.
    /// </summary>
    public class NurApiInvalidParameterException : NurApiException
    {
        /// <summary>
        /// Creates an exception with the given message.
        /// </summary>
        /// <param name="msg">Error message.</param>
        public NurApiInvalidParameterException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Creates an exception for the given method.
        /// </summary>
        /// <param name="msg">Error message.</param>
        /// <param name="method">Method where the parameter was refused.</param>
        public NurApiInvalidParameterException(string msg, string method) : base(method + ": " + msg)
        {
        }

        /// <summary>
        /// Creates an exception for a failure in the given method.
        /// </summary>
        /// <param name="msg">Error message.</param>
        /// <param name="method">Method where the parameter was refused.</param>
        /// <param name="file">Source file of that method.</param>
        /// <param name="line">Source line of that method.</param>
        public NurApiInvalidParameterException(string msg, string method, string file, int line)
            : base(msg, method, file, line)
        {
        }
    }
}
