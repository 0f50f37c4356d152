/*
 * Drives a logged-in MainApp against a second station on the loopback broadcast and checks
 * presence. The first test follows one profile: it gets listed with its text and avatar intact,
 * changes state, answers a user-list request, and announces its disconnection. The second test
 * runs the real list and login forms through modal dialogs, feeding in a peer's user and checking
 * that the state combo broadcasts.
 */
using System;
using System.IO;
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
	public class PresenceTests : Loopback
	{
		[Fact]
		public void LoggedInUserIsListedOnlineWithItsAvatarThenChangesStateAndLeaves()
		{
			using (Peer peer = new Peer()) {
				MainApp app = new MainApp();
				app.prepareConnection();
				Profile profile = new Profile(0, "Alice");
				// Accented characters check that the info text survives encoding and decoding
				// unchanged.
				profile.Info = "Née à Besançon, élevée à Sète, café crème très sucré, thé été";
				// 2000 random bytes is the same size ProtocolTests uses for its multi-segment
				// message. The fixed seed makes runs repeatable.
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

				// The wait polls the entry fetched earlier, so it relies on the session updating
				// that entry in place.
				profile.State = UserState.STATE_BUSY;
				app.Session.broadcastProfile();
				Assert.True(WaitFor(() => listed.State == UserState.STATE_BUSY));

				peer.Received.Clear();
				peer.Send(0, 0, MsgType.MSG_REQ_USERS_LIST, null);
				Assert.True(WaitFor(() => peer.Got(MsgType.MSG_USER_STATE)));

				peer.Received.Clear();
				app.Session.disconnect();
				Assert.True(WaitFor(() => {
					// Received is filled from the transport's side, so each poll scans a ToArray
					// snapshot. Byte 1 of a user state is the state, as in Peer.SendUser.
					foreach (IncomingMessageEventArgs e in peer.Received.ToArray())
						if (e.Type == MsgType.MSG_USER_STATE && e.Data[1] == (byte)UserState.STATE_DISCONNECTED)
							return true;
					return false;
				}));
			}
		}

		[Fact]
		public void ListFormShowsPeersFromTheLoginOnAndItsComboBroadcastsTheState()
		{
			// One saved profile means the login dialog's list has exactly one item to select.
			File.WriteAllText(ConfigFile, "<proximate><profiles><profile><name>Alice</name></profile></profiles></proximate>");
			using (Peer peer = new Peer()) {
				MainApp app = new MainApp();
				Exception beforeLogin = null, afterLogin = null;
				OnDialog(login => {
					FormList list = (FormList)Field(app, "fList");
					ComboBox state = (ComboBox)Field(list, "comboBoxState");
					// Changing the state before anyone is logged in must not throw; the exception
					// is kept and asserted only after ShowList returns.
					beforeLogin = Record.Exception(() => state.SelectedIndex = (int)UserState.STATE_BUSY);
					ListView profiles = Find<ListView>(login, l => true);
					profiles.Items[0].Selected = true;
					// Selecting the only profile and clicking the first context item logs in.
					profiles.ContextMenu.MenuItems[0].PerformClick();

					// Deferred by a timer so the checks run from the list's message loop once the
					// login dialog has closed.
					Timer loggedIn = new Timer();
					loggedIn.Tick += delegate {
						loggedIn.Dispose();
						afterLogin = Record.Exception(() => {
							// Bob comes while Alice still waits for a free id
							peer.SendUser(50, "Bob", UserState.STATE_ONLINE);
							Assert.True(WaitFor(() => app.Session.findUserById(50) != null));
							Assert.Contains("Bob [Online]", ((ListView)Field(list, "listMates")).Items.Cast<ListViewItem>().Select(i => i.Text));

							Assert.True(WaitFor(() => state.SelectedIndex == (int)UserState.STATE_ONLINE));
							state.SelectedIndex = (int)UserState.STATE_BUSY;
							Assert.True(WaitFor(() => peer.Received.ToArray().Cast<IncomingMessageEventArgs>().Any(e =>
								e.Type == MsgType.MSG_USER_STATE && e.Data[0] == app.Session.getProfile().id && e.Data[1] == (byte)UserState.STATE_BUSY)));
						});
						// Exit ends ShowList's loop whether or not the checks passed.
						ClickMenu(list, "Exit");
					};
					loggedIn.Start();
				});
				app.ShowList();
				app.Session.disconnect();

				// Failures inside the handlers were captured with Record.Exception because
				// OnDialog only prints what an action throws.
				Assert.Null(beforeLogin);
				Assert.Null(afterLogin);
			}
		}
	}
}
