namespace Proximate.Network
{
	/// <summary>
	/// INetworkAccess
	/// </summary>
	public interface INetworkAccess
	{
		/// <summary>
		/// Event IncomingMessage
		/// </summary>
		event IncomingMessageEventHandler IncomingMessage;

		/// <summary>
		/// Send a message
		/// </summary>
		/// <param name="msg">The message data</param>
		void sendMessage(byte[] msg);

		/// <summary>
		/// Connect to the network
		/// </summary>
		void connect();

		/// <summary>
		/// Disconnect from the network
		/// </summary>
		void disconnect();

		/// <summary>
		/// Get the maximum message capacity
		/// </summary>
		/// <returns>The capacity of one message</returns>
		short MessageCapacity {
			// The short type caps the reported capacity at 32767. Compare it with the length of
			// the array before calling sendMessage.
			get;
		}
	}
}
