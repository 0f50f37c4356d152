using System;
using System.Net;
using System.Net.Sockets;
using Proximate.Tools;

namespace Proximate.Network
{
	/// <summary>
	/// Receives UDP datagrams on one port, one at a time, and raises IncomingMessage with each
	/// datagram trimmed to its received length.
	/// </summary>
	public class BroadcastListener
	{
		private Socket socket = null;
		private IConsole console;
		private EndPoint tempRemoteEP;

		private IncomingMessageEventArgs asyncBuffer;
		public event IncomingMessageEventHandler IncomingMessage;

		///<summary>
		/// Called by BeginReceiveFrom when it's done.
		///</summary>
		protected void onIncomingAsyncMessage(IAsyncResult r)
		{
			IncomingMessageEventArgs args = (IncomingMessageEventArgs)r.AsyncState;
			try
			{
				// EndReceiveFrom returns the byte count, so a 120-byte datagram yields a 120-byte
				// Data array instead of a BUFFER_SIZE one.
				byte[] data = new byte[socket.EndReceiveFrom(r, ref tempRemoteEP)];
				Array.Copy(args.Data, data, data.Length);
				args.Data = data;
			}
			catch(Exception e)
			{
				// also when Stop closed the socket: Listen does nothing then
				console.WriteLine("NET: EndReceiveFrom interrupted: " + e.Message);
				Listen();
				return;
			}
			// Listen is rearmed only after the handlers return, so at most one receive is pending
			// at a time.
			IncomingMessage(this, args);
			Listen();
		}

		public void Stop()
		{
			if(running && socket != null)
			{
				try
				{
					socket.Close();
					socket = null;
				}
				catch(Exception e)
				{
					console.WriteLine("NET: Close interrupted: " + e.ToString());
				}
			}
			running = false;
		}

		public void Start()
		{
			running = true;

			// The rest of the udp station logic is async, so Listen just registers itself as a callback
			// when the asynchronous supersocket udp-thingy gets something to talk about.
			// Either that, or it throws an exception, in which case the error is logged.
			tempRemoteEP = new IPEndPoint(IPAddress.Any, 0);
			Listen();
		}

		bool running = false;

		/// <summary>
		/// Calls BeginReceiveFrom until it reaches the end of the async world.
		/// </summary>
		public void Listen()
		{
			if(!running) return;

			try
			{
				// Each receive gets a fresh buffer because the previous one was handed to the
				// handlers as args.Data.
				asyncBuffer = new IncomingMessageEventArgs(new byte[BroadcastNetwork.BUFFER_SIZE]);

				socket.BeginReceiveFrom(asyncBuffer.Data, 
					0, 
					BroadcastNetwork.BUFFER_SIZE, 
					SocketFlags.None, 
					ref  tempRemoteEP, 
					new AsyncCallback(onIncomingAsyncMessage), 
					asyncBuffer);
			}
			catch(Exception e)
			{
				console.WriteLine("NET: BeginReceiveFrom interrupted: " + e.Message);
			}
		}

		public void Connect(IPAddress localAddress, IPAddress groupAddress, int groupPort)
		{
			// this is the udp station approach, i.e. the groupAddress is of no use here (it's used for the sender instead).
			try 
			{
				EndPoint ep = new IPEndPoint(localAddress, groupPort);
				socket = new Socket(ep.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
				// ReuseAddress only takes effect when set before Bind; it lets several listeners
				// on one host share the port.
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				socket.Bind(ep);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
				console.WriteLine("NET: Listener bound to " + socket.LocalEndPoint.ToString());
			}
			catch(Exception e)
			{
				console.WriteLine("NET: Listener Connect interrupted: " + e.ToString());
			}
		}


		public BroadcastListener(IConsole console)
		{
			this.console = console;
		}

	}
}
