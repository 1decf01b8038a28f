/*
 * Holds the fixed IPv4 mDNS multicast group and port 5353 endpoints for sending and for binding
 * the receive socket.
 */
using System.Net;
using System.Net.Sockets;

namespace NurApiDotnNet.Transport.Mdns
{
	struct MdnsIPv4
	{
		public static IPAddress Address = IPAddress.Parse("224.0.0.251");
		public static IPEndPoint TransmitEndPoint = new IPEndPoint(Address, 5353);
		public static IPEndPoint ReceiveEndPoint = new IPEndPoint(IPAddress.Any, 5353);
	}
}
