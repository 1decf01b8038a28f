using System;

namespace NurApiDotNet.Exceptions
{
    /// <summary>
    /// Error raised by the API; the message names the method that failed.
    /// </summary>
    public class NurApiException : Exception
    {
        /// <summary>
        /// Creates an exception for the given message only.
        /// </summary>
        /// <param name="msg">Error message.</param>
        public NurApiException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Creates an exception for a failure in the given method.
        /// </summary>
        /// <param name="msg">Error message.</param>
        /// <param name="method">Method where the error was raised.</param>
        /// <param name="file">Source file of that method.</param>
        /// <param name="line">Source line of that method.</param>
        public NurApiException(string msg, string method, string file, int line)
            : base(method + ": " + msg + " (" + file + ":" + line + ")")
        {
        }
    }
}
