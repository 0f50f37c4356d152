/*
 * Joins a BroadcastListener and a BroadcastSender that share one console into one network
 * endpoint. connect must be called first: it aims the sender at the group address on port 11000,
 * binds the listener to any local address on that same port, subscribes to it and starts
 * receiving. Each received message is logged and raised again from this object's IncomingMessage,
 * and disconnect stops only the listener.
 */
using System;
using System.Net;
using Proximate.Tools;

namespace Proximate.Network
{
	public class BroadcastNetwork : INetworkAccess
	{
		public static readonly short BUFFER_SIZE = 800;
		public event IncomingMessageEventHandler IncomingMessage;
		BroadcastListener listener;
		BroadcastSender sender;
		IConsole console;

		public BroadcastNetwork()
		{
			// The default console sends its lines to port 11001, so debugging output does not mix
			// with traffic on port 11000.
			console = new BroadcastConsole();

			listener = new BroadcastListener(console);
			sender = new BroadcastSender(console);
		}

		public BroadcastNetwork(IConsole console)
		{
			this.console = console;
			listener = new BroadcastListener(console);
			sender = new BroadcastSender(console);
		}

		/// <summary>
		/// The broadcast address: the environment variable PROXIMATE_BROADCAST when set, else IPAddress.Broadcast
		/// </summary>
		public static IPAddress GroupAddress
		{
			get
			{
				string address = Environment.GetEnvironmentVariable("PROXIMATE_BROADCAST");
				return (address == null) ? IPAddress.Broadcast : IPAddress.Parse(address);
			}
		}

		public short MessageCapacity
		{
			get
			{
				return BUFFER_SIZE;
			}
		}

		public void connect()
		{
			try
			{
				IPAddress localAddress = IPAddress.Any;
				IPAddress groupAddress = GroupAddress;
				int groupPort = 11000;

				sender.Connect(groupAddress, groupPort);
				listener.Connect(localAddress, groupAddress, groupPort);

				// Removing first keeps exactly one subscription when connect runs again; removing
				// an absent handler does nothing.
				listener.IncomingMessage -= new IncomingMessageEventHandler(listener_IncomingMessage); // once, on a connect again
				listener.IncomingMessage += new IncomingMessageEventHandler(listener_IncomingMessage);
				listener.Start();
			}
			catch(Exception e)
			{
				console.WriteLine("NET: Connect exception: " + e.Message);
			}
		}

		public void disconnect()
		{
			console.WriteLine("NET: Disconnecting...");
			listener.Stop();
			console.WriteLine("NET: Disconnected!");
		}

		private void listener_IncomingMessage(object sender, IncomingMessageEventArgs e)
		{
			console.WriteLine("NET: Received "+e.Data.Length+" bytes");
			IncomingMessage(this, e);
		}

		public void sendMessage(byte[] msg)
		{
			sender.SendMessage(msg);
			console.WriteLine("NET: Sent "+msg.Length+" bytes");
		}
	}
}
