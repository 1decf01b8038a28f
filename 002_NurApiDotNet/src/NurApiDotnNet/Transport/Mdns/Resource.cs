/*
 * Record classes that each read their data from a PacketParser positioned at that data, passing
 * the owner name and DNS type code to their base class. A and AAAA take exactly length bytes as an
 * IPv4 or IPv6 address; CNAME and PTR read a domain name and ignore length; TXT reads length bytes
 * as strings.
 */
using System.Net;
using System.Collections.Generic;

namespace NurApiDotnNet.Transport.Mdns
{
    class A : AddressResource
    {
        public A(PacketParser packet, string domain, int length)
            : base(domain, 1)
        {
            // IPAddress(byte[]) accepts only 4 or 16 bytes, so any other length throws here.
            byte[] bytes = packet.PopBytes(length);
            address = new IPAddress(bytes);
        }
    }
    class CNAME : TargetResource
    {
        public CNAME(PacketParser packet, string domain, int length)
            : base(domain, 5)
        {
            // Length is unused, so how far the parser advances depends on PopDomain alone.
            target = packet.PopDomain();
        }
    }
    class PTR : TargetResource
    {
        public PTR(PacketParser packet, string domain, int length)
            : base(domain, 12)
        {
            target = packet.PopDomain();
        }
    }
    class TXT : Resource
    {
        public List<string> txt { get; set; }

        public TXT(PacketParser packet, string domain, int length)
            : base(domain, 16)
        {
            txt = packet.PopStrings(length);
        }
    }
    class AAAA : AddressResource
    {
        public AAAA(PacketParser packet, string domain, int length)
            : base(domain, 28)
        {
            byte[] bytes = packet.PopBytes(length);
            address = new IPAddress(bytes);
        }
    }
}
