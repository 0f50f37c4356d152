using System;
using System.Linq;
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
		private IncomingMessageEventArgs From(Peer peer, int fromId)
		{
			return peer.Received.ToArray().Cast<IncomingMessageEventArgs>().FirstOrDefault(e => e.FromId == fromId);
		}

		[Fact]
		public void TransportFramesSingleAndMultiSegmentMessages()
		{
			using (Peer peer = new Peer()) {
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
		public void UserStateRulesAndTheUnknownUserOfALostSegment()
		{
			using (Peer peer = new Peer()) {
				Session session = (Session)new MainApp().Session;
				BroadcastNetwork network = new BroadcastNetwork(new NullConsole());
				session.PrepareConnection(network);
				try {
					Assert.True(WaitFor(() => peer.Got(MsgType.MSG_REQ_USERS_LIST)));

					peer.SendUser(60, "Bob", UserState.STATE_ONLINE);
					Assert.True(WaitFor(() => session.findUserById(60) != null));
					peer.SendUser(60, "Bob", UserState.STATE_DISCONNECTED);
					Assert.True(WaitFor(() => session.findUserById(60) == null));

					peer.Received.Clear();
					peer.Send(61, 0, MsgType.MSG_USER_STATE, new byte[] { 0 });
					Assert.True(WaitFor(() => peer.Got(MsgType.MSG_REQ_USERS_LIST)));

					peer.SendRaw(new byte[] { 0, 62, 2, 0, 0, 0, 0, 1, 0, 9 });
					Assert.True(WaitFor(() => session.findUserById(62) != null));
					Assert.Equal("(unknown user)", session.findUserById(62).name);
				} finally {
					network.disconnect();
				}
			}
		}

		[Fact]
		public void FreeIdsSkipTakenOnes()
		{
			Session session = (Session)new MainApp().Session;
			session.addUser(new User(1, "Alice"));
			session.addUser(new User(2, "Bob"));
			session.addSpace(new Space(0x80, "room"));

			Assert.Equal(3, session.findAvailableUserId());
			Assert.Equal(0x81, session.findAvailableRoomId());
		}
	}
}
