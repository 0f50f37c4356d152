/*
 * Tests the wire layer and the session's protocol rules over the loopback broadcast. Messages are
 * framed by a Transport and reassembled whole; user and system messages are applied, or answered
 * with a user-list request when malformed. The raw network delivers each datagram once at its
 * length, the console reaches UDP port 11001, and free ids skip taken ones.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Proximate.Framework;
using Proximate.GUI;
using Proximate.Messaging;
using Proximate.Network;
using Proximate.Tools;
using Xunit;

namespace Proximate.Tests
{
	public class ProtocolTests : Loopback
	{
		/// <summary>
		/// The first message from that sender id, taken from a snapshot since Received grows on
		/// another thread.
		/// </summary>
		private IncomingMessageEventArgs From(Peer peer, int fromId)
		{
			return peer.Received.ToArray().Cast<IncomingMessageEventArgs>().FirstOrDefault(e => e.FromId == fromId);
		}

		[Fact]
		public void TransportFramesSingleAndMultiSegmentMessages()
		{
			using (Peer peer = new Peer()) {
				// A 3-byte and a 2000-byte payload must arrive with their types and exact bytes,
				// the large one reassembled.
				byte[] small = { 1, 2, 3 };
				byte[] large = new byte[2000];
				new Random(3).NextBytes(large);
				peer.Send(11, 0, MsgType.MSG_ROOM_MESSAGE, small);
				peer.Send(12, 0, MsgType.MSG_USER_AVATAR, large);

				Assert.True(WaitFor(() => From(peer, 11) != null && From(peer, 12) != null));
				Assert.Equal(MsgType.MSG_ROOM_MESSAGE, From(peer, 11).Type);
				Assert.Equal(small, From(peer, 11).Data);
				Assert.Equal(MsgType.MSG_USER_AVATAR, From(peer, 12).Type);
				Assert.Equal(large, From(peer, 12).Data);
			}
		}

		[Fact]
		public void UserStateSystemMessageAndLostSegmentRules()
		{
			using (Peer peer = new Peer()) {
				Session session = (Session)new MainApp().Session;
				BroadcastNetwork network = new BroadcastNetwork(new NullConsole());
				session.PrepareConnection(network);
				try {
					// Preparing the connection makes the session broadcast a user-list request.
					Assert.True(WaitFor(() => peer.Got(MsgType.MSG_REQ_USERS_LIST)));

					peer.SendUser(60, "Bob", UserState.STATE_ONLINE);
					Assert.True(WaitFor(() => session.findUserById(60) != null));
					peer.SendUser(60, "Bob", UserState.STATE_DISCONNECTED);
					Assert.True(WaitFor(() => session.findUserById(60) == null));
					// The state claims a 1000-byte avatar but none follows, so the user is listed
					// with a null avatar.
					peer.SendUser(63, "Dan", UserState.STATE_ONLINE, 1000);
					Assert.True(WaitFor(() => session.findUserById(63) != null));
					Assert.Null(session.findUserById(63).GetAvatar());

					peer.Received.Clear();
					// A one-byte user state is too short to read; the session answers by asking
					// for the user list again.
					peer.Send(61, 0, MsgType.MSG_USER_STATE, new byte[] { 0 });
					Assert.True(WaitFor(() => peer.Got(MsgType.MSG_REQ_USERS_LIST)));

					string shown = null;
					OnDialog(box => { shown = MessageText(box); box.DialogResult = DialogResult.OK; });
					// A system message is a byte then a string; the string appears in a message
					// box, read through MessageText.
					ByteStreamWriter message = new ByteStreamWriter(255);
					message.pushByte(1);
					message.pushString("Network going down");
					peer.Send(61, 0, MsgType.MSG_SYS_MESSAGE, message.getDataCopy());
					Assert.True(WaitFor(() => shown == "Network going down"));

					// Bytes sent past the Transport, yet the session still lists user 62, with a
					// placeholder name.
					peer.SendRaw(new byte[] { 0, 62, 2, 0, 0, 0, 0, 1, 0, 9 });
					Assert.True(WaitFor(() => session.findUserById(62) != null));
					Assert.Equal("(unknown user)", session.findUserById(62).name);
				} finally {
					// Runs even when an assertion fails, so the network stops before the next
					// test.
					network.disconnect();
				}
			}
		}

		[Fact]
		public void BroadcastNetworkHandsOnEachDatagramAtItsLengthUntilDisconnected()
		{
			BroadcastNetwork network = new BroadcastNetwork(new NullConsole());
			ArrayList received = ArrayList.Synchronized(new ArrayList());
			network.IncomingMessage += delegate(object sender, IncomingMessageEventArgs e) { received.Add(e.Data); };
			network.connect();
			network.sendMessage(new byte[] { 1, 2, 3 });
			Assert.True(WaitFor(() => received.Count == 1));
			network.disconnect();
			// Leaves time for any extra delivery, so Single proves one datagram of exactly 3 bytes
			// arrived and nothing after disconnect.
			Thread.Sleep(200);
			Assert.Equal(new byte[] { 1, 2, 3 }, Assert.Single(received));
		}

		[Fact]
		public void BroadcastConsoleLinesReachPort11001()
		{
			using (UdpClient listener = new UdpClient()) {
				// ReuseAddress lets the test bind 11001 beside other listeners. The 5-second
				// timeout makes Receive throw instead of hanging.
				listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				listener.Client.Bind(new IPEndPoint(IPAddress.Any, 11001));
				listener.Client.ReceiveTimeout = 5000;
				new BroadcastConsole().WriteLine("console check");
				IPEndPoint from = null;
				string line;
				// Other lines on the port are skipped until the test line arrives, which carries a
				// prefix ending in "] ".
				do {
					line = Encoding.ASCII.GetString(listener.Receive(ref from));
				} while (!line.EndsWith("] console check\r\n"));
			}
		}

		[Fact]
		public void FreeIdsSkipTakenOnes()
		{
			Session session = (Session)new MainApp().Session;
			session.addUser(new User(1, "Alice"));
			session.addUser(new User(2, "Bob"));
			session.addSpace(new Space(0x80, "room"));

			// Ids 1 and 2 are taken, so 3 is next; room 0x80 is taken, so 0x81.
			Assert.Equal(3, session.findAvailableUserId());
			Assert.Equal(0x81, session.findAvailableRoomId());
		}
	}
}
