/*
 * Request and Response specialise Message: a Request collects Query questions to send, while a
 * Response either parses received bytes or starts empty with its response flag set.
 */
namespace NurApiDotnNet.Transport.Mdns
{
    class Request : Message
    {
        public Request()
            : base()
        {

        }

        public Request(Query query)
            : this()
        {
            Add(query);
        }

        public void Add(Query query)
        {
            questions.Add(query);
        }
    }

    class Response : Message
    {
        public Response()
            : base()
        {
            // Set response bit in flags field
            flags = (ushort)(flags | 0x8000);
        }

        /// <summary>
        /// Flags come from the parsed data here, so the response bit is not forced.
        /// </summary>
        public Response(byte[] data)
            : base(data)
        {
        }
    }
}
