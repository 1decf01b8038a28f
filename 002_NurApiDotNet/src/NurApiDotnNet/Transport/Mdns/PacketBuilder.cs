/*
 * Accumulates the bytes of a DNS wire-format packet in the order Add is called. Ushort values are
 * written big-endian, and domain names become length-prefixed labels closed by a zero byte.
 * GetBytes copies the buffer out, so one builder can be appended to another.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace NurApiDotnNet.Transport.Mdns
{
	class PacketBuilder
	{
		/// <summary>
		/// Holds boxed bytes only; the CopyTo into byte[] in GetBytes relies on every element being
		/// a byte.
		/// </summary>
		ArrayList list = new ArrayList();

		public void Add(byte value)
		{
			list.Add(value);
		}

		/// <summary>
		/// Example: 0x0001 is written as 00 01 regardless of host byte order.
		/// </summary>
		public void Add(ushort value)
		{
			ushort networkValue = (ushort)System.Net.IPAddress.
				HostToNetworkOrder((short)value);

			list.AddRange(BitConverter.GetBytes(networkValue));
		}

		public void Add(byte[] bytes)
		{
			list.AddRange(bytes);
		}

		public void Add(Label label)
		{
			Add(label.Length);
			Add(label.GetBytes());
		}

		public void Add(string domain)
		{
			char[] separators = new char[] {'.'};
			// Trim drops outer dots, so "printer.local." yields labels "printer" and "local".
			foreach (string s in domain.Trim(separators).Split(separators))
			{
				Add(new Label(s));
			}
			Add((byte)0);
		}

		public void Add(PacketBuilder packet)
		{
			list.AddRange(packet.GetBytes());
		}

		public byte[] GetBytes()
		{
			byte[] bytes = new byte[list.Count];
			list.CopyTo(bytes);
			return bytes;
		}
	}
}
