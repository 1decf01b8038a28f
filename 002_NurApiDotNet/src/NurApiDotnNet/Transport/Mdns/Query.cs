/*
 * Each query class differs only in the DNS record type code it sets after the base constructor has
 * taken the name: A is 1, CNAME 5, PTR 12, TXT 16, AAAA 28 and SRV 33.
 */
namespace NurApiDotnNet.Transport.Mdns
{
    class QueryA : Query
    {
        public QueryA(string name)
            : base(name)
        {
            // Assigned after base(name) has run, so the base constructor only sees the default
            // QueryType.
            QueryType = 1;
        }
    }
    class QueryCNAME : Query
    {
        public QueryCNAME(string name)
            : base(name)
        {
            QueryType = 5;
        }
    }
    class QueryPTR : Query
    {
        public QueryPTR(string name)
            : base(name)
        {
            QueryType = 12;
        }
    }
    class QueryTXT : Query
    {
        public QueryTXT(string name)
            : base(name)
        {
            QueryType = 16;
        }
    }
    class QueryAAAA : Query
    {
        public QueryAAAA(string name)
            : base(name)
        {
            QueryType = 28;
        }
    }
    class QuerySRV : Query
    {
        public QuerySRV(string name)
            : base(name)
        {
            QueryType = 33;
        }
    }
}
