using System;
using System.Collections;

using Proximate.Network;
using Proximate.Messaging;
using Proximate.Tools;

namespace Proximate.Framework
{
	/// <summary>
	/// Transport
	/// </summary>
	public class Transport
	{
#region Event handling

		/// <summary>
		/// IncomingMessage
		/// </summary>
		public event IncomingMessageEventHandler IncomingMessage;

#endregion

#region Constructor

		/// <summary>
		/// Transport constructor.
		/// </summary>
		public Transport(INetworkAccess network, IConsole console)
		{
			this.network = network;
			this.console = console;

			transfers = new Hashtable();

			network.IncomingMessage +=
				new IncomingMessageEventHandler(network_IncomingMessage);
		}

#endregion

#region Public methods

		/// <summary>
		/// connect
		/// </summary>
		public void connect()
		{
			network.connect();
		}

		/// <summary>
		/// disconnect
		/// </summary>
		public void disconnect()
		{
			network.disconnect();
		}

		/// <summary>
		/// Send message
		/// </summary>
		/// <param name="msg">RawMessage instance</param>
		public void sendMessage(RawMessage msg)
		{
			byte[] data;
			if (msg.Data != null) {
				data = msg.Data;
			} else {
				data = new byte[0];
			}

			// 16 bytes of each packet are kept for headers. For example, a capacity of 1024 gives
			// segments of 1008 bytes.
			short segmentCapacity = (short)(network.MessageCapacity - 16);
			// The test is strict, so data of exactly segmentCapacity bytes goes out segmented.
			if (data.Length < segmentCapacity) {
				ByteStreamWriter sw = new ByteStreamWriter(network.MessageCapacity);
				pushSegmentHeader(sw, msg, PacketType.SINGLE);
				sw.pushByte((byte)msg.Type);
				// The length is a short, so MessageCapacity must stay within the range of a short.
				sw.pushShort((short)data.Length);
				sw.pushArray(data);
				network.sendMessage(sw.getDataCopy());

				console.WriteLine("TRN: Send Sng: "+data.Length+" b");
			} else {
				ByteStreamWriter sw = new ByteStreamWriter(network.MessageCapacity);
				pushSegmentHeader(sw, msg, PacketType.MULTI_HEADER);
				sw.pushByte((byte)msg.Type);
				sw.pushInt(data.Length);
				network.sendMessage(sw.getDataCopy());

				console.WriteLine("TRN: Send HDR: "+data.Length+" total b");

				ByteStreamReader sr = new ByteStreamReader(data);
				int pos = 0;
				// For 2500 bytes with 1008-byte segments the packets carry 0+1008, 1008+1008 and
				// 2016+484. The loop stops once a read yields no bytes.
				byte[] buf = sr.nextBytes(segmentCapacity);
				while (buf.Length > 0) {
					console.WriteLine("TRN: Send SEG: "+pos+"+"+buf.Length+" b");
					sw = new ByteStreamWriter(network.MessageCapacity);
					pushSegmentHeader(sw, msg, PacketType.MULTI_SEGMENT);
					sw.pushInt(pos);
					sw.pushShort((short)buf.Length);
					sw.pushArray(buf);
					network.sendMessage(sw.getDataCopy());

					pos = sr.Pos;
					buf = sr.nextBytes(segmentCapacity);
				}

				console.WriteLine("TRN: End of segmented message");
			}
		}

#endregion

#region Helper functions

		/// <summary>
		/// pushSegmentHeader
		/// </summary>
		/// <param name="data">ByteWriter instance</param>
		/// <param name="msg">RawMessage instance</param>
		/// <param name="type">Segment type</param>
		private void pushSegmentHeader(ByteStreamWriter data, RawMessage msg, PacketType type)
		{
			data.pushByte((byte)msg.ToId);
			data.pushByte((byte)msg.FromId);
			data.pushByte((byte)type);
		}

#endregion

#region Private methods

		/// <summary>
		/// PacketType enumeration
		/// </summary>
		private enum PacketType
		{
			// .SINGLE : complete message encapsulated in one network packet
			//    [byte(1)] Destination Id
			//    [byte(1)] Source Id
			//    [byte(1)] Segment type
			//       [byte(1)] Message MsgType
			//       [short(2)] data length
			//       [byte[...]] message data
			SINGLE = 0,

			// .MULTI_HEADER / .MULTI_SEGMENT : multiple segment message
			//....Header:
			//    [byte(1)] Destination Id
			//    [byte(1)] Source Id
			//    [byte(1)] Segment type
			//       [byte(1)] Message MsgType
			//       [int(4)] total data length
			//....Multiple data packet:
			//    [byte(1)] Destination Id
			//    [byte(1)] Source Id
			//    [byte(1)] Segment type
			//       [int(4)] data start position
			//       [short(2)] data length
			//       [byte[...]] data array
			MULTI_HEADER = 1,
			MULTI_SEGMENT = 2
		}

		/// <summary>
		/// A struct, but Data is an array reference, so writes through a copy reach the stored
		/// buffer.
		/// </summary>
		private struct Transfer {
			public MsgType MsgType;
			public byte[] Data;
		}

		/// <summary>
		/// network_IncomingMessage
		/// </summary>
		private void network_IncomingMessage(object sender, IncomingMessageEventArgs e)
		{
			ByteStreamReader sr = new ByteStreamReader(e.Data);

			int toId = sr.nextByte();
			int fromId = sr.nextByte();

			PacketType st = (PacketType)sr.nextByte();
			switch (st) {
				case PacketType.SINGLE:
					{
						IncomingMessageEventArgs arg = new IncomingMessageEventArgs();
						arg.ToId = toId;
						arg.FromId = fromId;
						arg.Type = (MsgType)sr.nextByte();
						short dlen = sr.nextShort();
							arg.Data = sr.nextBytes(dlen);

						console.WriteLine("TRN: Recv SNG for "+dlen+" b");
						IncomingMessage(this, arg);
					}
					break;
				case PacketType.MULTI_HEADER:
					{
						Transfer tr = new Transfer();
						tr.MsgType = (MsgType)sr.nextByte();
						int total = sr.nextInt();
						tr.Data = new byte[total];

						console.WriteLine("TRN: Recv HDR for "+total+" b");

						if (total > 0) {
							// Pending transfers are keyed only by sender id. A new header from the
							// same sender replaces its unfinished transfer.
							byte trKey = (byte)fromId;
							if (transfers.ContainsKey(trKey)) {
								console.WriteLine("TRN: /!\\ Simult. transf. from "+trKey);
							}
							transfers[trKey] = tr;
						} else {
							// Special case: warning, this packet never triggers
							// any message sequence after the header
							console.WriteLine("TRN: Empty data segment");
							// No segment will follow to complete a zero-length message, so it is
							// delivered at once.
							IncomingMessageEventArgs arg = new IncomingMessageEventArgs();
							arg.ToId = toId;
							arg.FromId = fromId;
							arg.Type = tr.MsgType;
							arg.Data = new byte[0];
							IncomingMessage(this, arg);
						}
					}
					break;
				case PacketType.MULTI_SEGMENT:
					{
						byte trKey = (byte)fromId;
						if (!transfers.ContainsKey(trKey)) {
							console.WriteLine("TRN: /!\\ Recv lost SEG => ignoring");

							// A segment with no pending transfer is passed up as MSG_RAW_MESSAGE
							// with null data. Protocol treats it as corrupt.
							IncomingMessageEventArgs arg = new IncomingMessageEventArgs();
							arg.ToId = toId;
							arg.FromId = fromId;
							arg.Type = MsgType.MSG_RAW_MESSAGE;
							arg.Data = null;
							IncomingMessage(this, arg);
						} else {
							Transfer tr = (Transfer)transfers[trKey];

							int segStart = sr.nextInt();
							short segDataLen = sr.nextShort();
							byte[] segData = sr.nextBytes(segDataLen);

							console.WriteLine("TRN: Recv SEG: "+segStart+"+"+segDataLen+" b");
							// Each segment is placed at its stated offset, so segments need not
							// arrive in order.
							for (int i=0; i<segDataLen; i++) {
								tr.Data[segStart + i] = segData[i];
							}

							// The transfer ends when a segment reaches the total length, not by
							// counting the bytes received.
							if (segStart + segDataLen == tr.Data.Length) {
								console.WriteLine("TRN: Received "+tr.Data.Length+" b");
								transfers.Remove(trKey);
								IncomingMessageEventArgs arg = new IncomingMessageEventArgs();
								arg.ToId = toId;
								arg.FromId = fromId;
								arg.Type = tr.MsgType;
								arg.Data = tr.Data;
								IncomingMessage(this, arg);
							}
						}
					}
					break;
			}
		}

		private INetworkAccess network;
		private IConsole console;
		private Hashtable transfers;

#endregion

	}
}
