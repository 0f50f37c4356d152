using System;
using Proximate.Applications;
using Proximate.Framework;
using Proximate.GUI;
using Proximate.Messaging;
using Proximate.Network;
using Xunit;

namespace Proximate.Tests
{
	public class PresenceTests : Loopback
	{
		[Fact]
		public void LoggedInUserIsListedOnlineWithItsAvatarThenChangesStateAndLeaves()
		{
			using (Peer peer = new Peer()) {
				MainApp app = new MainApp();
				app.prepareConnection();
				Profile profile = new Profile(0, "Alice");
				profile.Info = "Née à Besançon, élevée à Sète, café crème très sucré, thé été";
				byte[] avatar = new byte[2000];
				new Random(7).NextBytes(avatar);
				profile.SetAvatar(avatar);
				app.connect(profile);

				Assert.True(WaitFor(() => profile.id != 0 && app.Session.findUserById(profile.id) != null));
				IUser listed = app.Session.findUserById(profile.id);
				Assert.Equal("Alice", listed.name);
				Assert.Equal(profile.Info, listed.Info);
				Assert.Equal(UserState.STATE_ONLINE, listed.State);
				Assert.Equal(avatar, listed.GetAvatar());

				profile.State = UserState.STATE_BUSY;
				app.Session.broadcastProfile();
				Assert.True(WaitFor(() => listed.State == UserState.STATE_BUSY));

				peer.Received.Clear();
				peer.Send(0, 0, MsgType.MSG_REQ_USERS_LIST, null);
				Assert.True(WaitFor(() => peer.Got(MsgType.MSG_USER_STATE)));

				peer.Received.Clear();
				app.Session.disconnect();
				Assert.True(WaitFor(() => {
					foreach (IncomingMessageEventArgs e in peer.Received.ToArray())
						if (e.Type == MsgType.MSG_USER_STATE && e.Data[1] == (byte)UserState.STATE_DISCONNECTED)
							return true;
					return false;
				}));
			}
		}
	}
}
