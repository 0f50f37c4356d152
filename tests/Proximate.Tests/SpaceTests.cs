/*
 * Tests spaces with the example Hello plug-in, loaded from beside the exe. Spaces are created and
 * managed through the users dialog, driven by Move and ClickMenu inside OnDialog actions. Each
 * result is checked in the member list of the last space state the peer received, decoded by
 * LastSpaceMembers. Invited builds the common start: a logged-in user placed in space 0x90 by the
 * peer's user 50.
 */
using System.Linq;
using System.Windows.Forms;
using Proximate.Applications;
using Proximate.Framework;
using Proximate.GUI;
using Proximate.Messaging;
using Proximate.Network;
using Xunit;

namespace Proximate.Tests
{
	public class SpaceTests : Loopback
	{
		/// <summary>
		/// Must match the id in HelloFactory.Info.
		/// </summary>
		private const string HelloId = "proximate.hello";

		/// <summary>Selects the user in the FormUsers list that holds it and clicks the button</summary>
		private static void Move(Form dialog, string user, string button)
		{
			// Picks the visible list that currently holds the user, so the same call works in
			// either direction.
			ListView list = Find<ListView>(dialog, l => l.Visible && l.Items.Cast<ListViewItem>().Any(i => i.Text == user));
			foreach (ListViewItem item in list.Items)
				item.Selected = item.Text == user;
			Find<Button>(dialog, b => b.Text == button).PerformClick();
		}

		/// <summary>The members of the last space state the peer received</summary>
		private static byte[] LastSpaceMembers(Peer peer)
		{
			IncomingMessageEventArgs state = peer.Received.ToArray().Cast<IncomingMessageEventArgs>().LastOrDefault(e => e.Type == MsgType.MSG_ROOM_STATE);
			if (state == null) return null;
			// Layout follows Peer.SendSpace: id byte, then each string as a length byte and its
			// characters. For a name of 2 and an app id of 1, Data[4] is the app id length, the
			// count is at Data[6], and members start at 7. Sorting makes the check order-free.
			int nameLength = state.Data[1];
			int appIdLength = state.Data[2 + nameLength];
			return state.Data.Skip(4 + nameLength + appIdLength).Take(state.Data[3 + nameLength + appIdLength]).OrderBy(b => b).ToArray();
		}

		/// <summary>A logged-in Alice whom the peer's Bob invited into a Hello space, Carol known too</summary>
		private static MainApp Invited(Peer peer)
		{
			MainApp app = LoggedIn("Alice");
			peer.SendUser(50, "Bob", UserState.STATE_ONLINE);
			peer.SendUser(51, "Carol", UserState.STATE_ONLINE);
			// The space's members are the logged-in user and 50; user 51 is known but outside.
			peer.SendSpace(50, 0x90, "Hello room", HelloId, app.Session.getProfile().id, 50);
			Assert.True(WaitFor(() => app.Session.findSpaceById(0x90) != null));
			return app;
		}

		[Fact]
		public void ExamplePlugInIsLoadedBesideTheExe()
		{
			MainApp app = new MainApp();
			// LoadApps finds the plug-in beside the exe and returns it through a factory stub by
			// id.
			app.LoadApps();
			IAppFactoryStub hello = app.findAppFactoryById(HelloId);

			Assert.Equal("Hello", hello.GetAppInfo().title);
			Assert.Equal("1.0", hello.GetAppInfo().version);
			Assert.NotNull(hello.GetIcon());
		}

		[Fact]
		public void CreateSpaceInvitesExactlyTheMovedUsers()
		{
			using (Peer peer = new Peer()) {
				MainApp app = LoggedIn("Alice");
				int me = app.Session.getProfile().id;
				peer.SendUser(50, "Bob", UserState.STATE_ONLINE);
				peer.SendUser(51, "Carol", UserState.STATE_ONLINE);
				Assert.True(WaitFor(() => app.Session.findUserById(51) != null));

				string refusal = null;
				OnDialog(dialog => {
					// 50 and 51 go in and 50 comes out again; removing oneself is refused with a
					// message box, leaving oneself and 51.
					Move(dialog, "Bob", ">");
					Move(dialog, "Carol", ">");
					Move(dialog, "Bob", "<");
					OnDialog(box => { refusal = MessageText(box); box.DialogResult = DialogResult.OK; });
					Move(dialog, "Alice", "<");
					ClickMenu(dialog, "OK");
				});
				app.Session.createSpace("Hello room", HelloId);

				Assert.StartsWith("You can't remove yourself", refusal);
				Assert.True(WaitFor(() => LastSpaceMembers(peer) != null));
				Assert.Equal(new byte[] { (byte)me, 51 }, LastSpaceMembers(peer));
				// With no space yet, the first free id is 0x80, as FreeIdsSkipTakenOnes shows.
				Space space = (Space)app.Session.findSpaceById(0x80);
				Assert.Equal(HelloId, space.appId);
				Assert.True(space.isUserIn((User)app.Session.findUserById(51)));
				Assert.False(space.isUserIn((User)app.Session.findUserById(50)));
				app.Session.disconnect();
			}
		}

		[Fact]
		public void ManagedSpaceBroadcastsTheNewMembers()
		{
			using (Peer peer = new Peer()) {
				MainApp app = Invited(peer);
				int me = app.Session.getProfile().id;

				// Removing 50 should leave only the logged-in user in the broadcast.
				OnDialog(dialog => { Move(dialog, "Bob", "<"); ClickMenu(dialog, "OK"); });
				app.Session.findSpaceById(0x90).manageUserList();

				Assert.True(WaitFor(() => LastSpaceMembers(peer) != null && LastSpaceMembers(peer).Length == 1));
				Assert.Equal(new byte[] { (byte)me }, LastSpaceMembers(peer));
				Assert.True(WaitFor(() => ((Space)app.Session.findSpaceById(0x90)).countUsers() == 1));
				app.Session.disconnect();
			}
		}

		[Fact]
		public void InvitedSpaceRunsThePlugInUntilLeft()
		{
			using (Peer peer = new Peer()) {
				MainApp app = Invited(peer);
				int me = app.Session.getProfile().id;
				ISpace space = app.Session.findSpaceById(0x90);
				Assert.Equal(HelloId, ((Space)space).appId);

				Tools.ByteStreamWriter said = new Tools.ByteStreamWriter(255);
				said.pushString("Bob is here");
				// The plug-in keeps this line first; the next state adds only 51, giving the
				// second line, "Carol: USER_ADDED".
				peer.Send(50, 0x90, MsgType.MSG_ROOM_MESSAGE, said.getDataCopy());
				peer.SendSpace(50, 0x90, "Hello room", HelloId, me, 50, 51);
				Assert.True(WaitFor(() => ((Space)space).countUsers() == 3));

				string title = null, text = null;
				OnDialog(box => { title = box.Text; text = MessageText(box); box.DialogResult = DialogResult.OK; });
				((Space)space).activate();
				// activate shows the kept lines under the space's name and sends the own "is here"
				// line to 0x90.
				Assert.Equal("Hello room", title);
				Assert.Equal("Bob is here\nCarol: USER_ADDED", text);
				Assert.True(WaitFor(() => peer.Received.ToArray().Cast<IncomingMessageEventArgs>().Any(e =>
					e.Type == MsgType.MSG_ROOM_MESSAGE && e.ToId == 0x90 && new Tools.ByteStreamReader(e.Data).nextString() == "Alice is here")));

				// Leaving drops the space locally and broadcasts its members without oneself, here
				// 50 and 51.
				space.leave();
				Assert.True(WaitFor(() => app.Session.findSpaceById(0x90) == null));
				Assert.True(WaitFor(() => LastSpaceMembers(peer).SequenceEqual(new byte[] { 50, 51 })));
				app.Session.disconnect();
			}
		}
	}
}
