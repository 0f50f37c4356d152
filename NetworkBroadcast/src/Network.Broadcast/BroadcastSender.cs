/*
 * Sends byte arrays as single UDP datagrams to one group endpoint, over a socket with broadcast
 * enabled. Connect builds the endpoint and socket and must come before SendMessage; failures in
 * Connect, SendTo or Close are written to the console rather than thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Proximate.Tools;

namespace Proximate.Network
{
	/// <summary>
	/// A simple UDP broadcast sender with the unreliable, unordered qualities such a poor transport protocol has.
	/// </summary>
	public class BroadcastSender
	{
		private EndPoint groupEP;
		private Socket socket;
		private IConsole console;

		public void SendMessage(byte[] msg)
		{
			try 
			{
				socket.SendTo(msg, groupEP);			
			}
			catch(Exception e)
			{
				console.WriteLine("NET: SendTo interrupted: " + e.ToString());
			}
		}

		public void StopSender()
		{
			if(socket != null)
			{
				try
				{
					socket.Close();
					// Cleared so a later StopSender call skips the close.
					socket = null;
				}
				catch(Exception e)
				{
					console.WriteLine("NET: Sender Close interrupted: " + e.ToString());
				}
			}

		}

		public void Connect(IPAddress groupAddress, int groupPort)
		{
			// Closes any socket from an earlier Connect, so reconnecting replaces it rather than
			// leaving it open.
			StopSender(); // the socket of a previous Connect
			try 
			{
				groupEP = new IPEndPoint(groupAddress, groupPort);
				socket = new Socket(groupEP.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
				console.WriteLine("NET: Broadcast to " + groupAddress.ToString());
			}
			catch(Exception e)
			{
				console.WriteLine("NET: Sender Connect interrupted: " + e.ToString());
			}

		}


		public BroadcastSender(IConsole console)
		{
			this.console = console;
		}


	}
}
