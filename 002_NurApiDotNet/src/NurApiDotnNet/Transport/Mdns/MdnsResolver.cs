/*
 * Sends mDNS queries as multicast UDP datagrams on every up network interface, and raises
 * ResponseReceivedEvent for each datagram received. BeginReceive creates and binds the single
 * shared UdpClient, joins the multicast group on each interface and starts an asynchronous receive
 * loop. ReceiveCallback re-arms that loop after every datagram and parses it into a Response.
 * EndReceive closes the client and clears the receiving flag; both are shared under one lock.
 * Sending uses whatever client BeginReceive created, so if none exists each per-interface attempt
 * fails, is swallowed, and nothing is sent.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace NurApiDotnNet.Transport.Mdns
{
	class MdnsResolver
	{
		UdpClient mUdpClient = null;
		bool mUdpClientReceiving = false;
		/// <summary>
		/// Guards mUdpClient and mUdpClientReceiving, which the send, start, stop and callback
		/// paths can touch from different threads.
		/// </summary>
		object mUdpClientLock = new object();

        public event EventHandler<Response> ResponseReceivedEvent;

		/// <summary>
		/// Always returns 0; failures on one interface are swallowed so the remaining interfaces
		/// are still tried.
		/// </summary>
		public short SendToAllInterfaces(Message message)
		{
			byte[] bytes = message.GetBytes();
			UdpClient udpClient;
			// Only the reference is read under the lock; sending happens outside it, so a
			// concurrent EndReceive can close the client mid-loop and the per-interface catch
			// absorbs that.
			lock (mUdpClientLock)
			{
				udpClient = mUdpClient;
			}

			// Send packet on all interfaces
			NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
			foreach (NetworkInterface i in interfaces)
			{
				try
				{
					// Only if interface is up
					if (i.OperationalStatus != OperationalStatus.Up)
						continue;

					// The IPv4 interface index selects the outgoing interface; it is converted to
					// network byte order for the MulticastInterface option, and any failure here
					// skips to the next interface.
					IPv4InterfaceProperties ip = i.GetIPProperties().GetIPv4Properties();
					
					// Set outgoing multicast interface
					udpClient.Client.SetSocketOption(
						SocketOptionLevel.IP,
						SocketOptionName.MulticastInterface,
						IPAddress.HostToNetworkOrder(ip.Index));

					// Send packet on this interface
					udpClient.Send(bytes, bytes.Length, MdnsIPv4.TransmitEndPoint);
				}
				catch (Exception)
				{
					// Continue sending on next interface
				}
			}

			return 0;
		}

		public void BeginReceive()
		{
			// The whole setup runs under the lock; the nested EndReceive takes the same lock
			// again, which Monitor allows on the same thread.
			lock (mUdpClientLock)
			{
				// Cleanup if already receiving
				if (mUdpClient != null)
				{
					EndReceive();
				}

				try
				{
					mUdpClient = new UdpClient();
					// ReuseAddress must be set before Bind so other mDNS listeners on this host
					// can share port 5353.
					mUdpClient.Client.SetSocketOption(
						SocketOptionLevel.Socket,
						SocketOptionName.ReuseAddress,
						true);

					mUdpClient.Client.Bind(MdnsIPv4.ReceiveEndPoint);

					// Set the TTL value for all send packets
					const int TimeToLive = 255;
					mUdpClient.Client.SetSocketOption(
						SocketOptionLevel.IP,
						SocketOptionName.MulticastTimeToLive,
						TimeToLive);

					// Join Multicast group on all Interfaces
					NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
					foreach (NetworkInterface i in interfaces)
					{

						try
						{
							// Ignore down interfaces
							if (i.OperationalStatus != OperationalStatus.Up)
								continue;

							IPv4InterfaceProperties ip = i.GetIPProperties().GetIPv4Properties();

							mUdpClient.Client.SetSocketOption(
								SocketOptionLevel.IP,
								SocketOptionName.AddMembership,
								new MulticastOption(MdnsIPv4.Address, ip.Index));
						}
						catch (Exception)
						{
							// Continue joining Multicast group on next interface
						}
					}

					// Set before the first BeginReceive so the callback's flag check does not drop
					// the first datagram.
					mUdpClientReceiving = true;

					// Kick off packet reception
					mUdpClient.BeginReceive(ReceiveCallback, mUdpClient);
				}
				catch (Exception)
				{
					mUdpClientReceiving = false;

					mUdpClient.Close();
					mUdpClient = null;
				}
			}
		}

		public void EndReceive()
		{
			lock (mUdpClientLock)
			{
				// Clearing the flag first makes any callback still pending return without using
				// the closed client.
				mUdpClientReceiving = false;
				if(mUdpClient != null)
				{
					mUdpClient.Close();
					mUdpClient = null;
				}
			}
		}

		/// <summary>
		/// Runs once per datagram; reception is re-armed before parsing, so a parse failure or a
		/// slow handler does not stop the loop.
		/// </summary>
		public void ReceiveCallback(IAsyncResult ar)
		{
			UdpClient udpClient = (UdpClient) ar.AsyncState;
			IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
			Byte[] receivedBytes = null;

            lock (mUdpClientLock)
            {
                // Close leaves a client's Client socket null, so a late callback from a client
                // replaced by a newer BeginReceive also exits here.
                if (!mUdpClientReceiving || udpClient.Client == null)
                    return;
            } 

			// Get received bytes
			try
			{

				receivedBytes = udpClient.EndReceive(ar, ref remoteEndPoint);
				udpClient.BeginReceive(ReceiveCallback, udpClient);
			}
			catch (Exception)
			{
				// EndReceive throws once the socket is closed, and returning here ends the loop
				// for that client.
				return;
			}
			if (receivedBytes == null)
				return;

			// Process received bytes
			try
			{
				// Malformed data makes the Response constructor throw; the empty catch drops that
				// datagram and also hides exceptions thrown by event handlers.
				Response response = new Response(receivedBytes);

				ResponseReceivedEvent?.Invoke(this, response);
			}
			catch
			{
			}
		}

        /// <summary>
        /// Each Send method wraps one question in a Request and multicasts it; answers come back
        /// only through ResponseReceivedEvent.
        /// </summary>
        public void SendQueryA(string domain)
        {
            Request message = new Request(new QueryA(domain));

            SendToAllInterfaces(message);
        }

        public void SendQueryPTR(string domain)
        {
            Request message = new Request(new QueryPTR(domain));

            SendToAllInterfaces(message);
        }

        public void SendQuerySRV(string domain)
        {
            Request message = new Request(new QuerySRV(domain));

            SendToAllInterfaces(message);
        }
    }
}
