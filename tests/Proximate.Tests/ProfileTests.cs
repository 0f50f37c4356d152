/*
 * Checks profile handling through the real dialogs: a new profile saved to the config file and
 * picked again at the next login, deletion guarded by a yes/no box, and the edit dialog writing
 * back only on OK. Each dialog is answered by an OnDialog action queued before the call that opens
 * it.
 */
using System.Windows.Forms;
using System.Xml;
using Proximate.Framework;
using Proximate.GUI;
using Xunit;

namespace Proximate.Tests
{
	public class ProfileTests : Loopback
	{
		[Fact]
		public void NewProfileIsSavedAndComesBackAtTheNextLogin()
		{
			MainApp app = new MainApp();
			// addProfile opens the edit dialog, and OK accepts its default texts checked below.
			OnDialog(f => ClickMenu(f, "OK"));
			Profile created = app.addProfile();
			created.SetAvatar(Picture());
			app.SaveConfig();

			MainApp next = new MainApp();
			// A fresh MainApp reads the file just saved; selecting the first item and clicking the
			// first context entry makes ShowLogin return that profile.
			OnDialog(login => {
				ListView list = Find<ListView>(login, l => true);
				list.Items[0].Selected = true;
				list.ContextMenu.MenuItems[0].PerformClick();
			});
			Profile loaded = next.ShowLogin();

			Assert.Equal("(my nickname)", loaded.name);
			Assert.Equal("my.name@my.provider", loaded.Email);
			Assert.Equal("My birthday is...", loaded.Info);
			// The avatar bytes compare equal only because Picture() encodes the same blank bitmap
			// identically each time.
			Assert.Equal(Picture(), loaded.GetAvatar());

			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<profile><name>Dan</name></profile>");
			// A profile element with no email child; Save must add one to the XML.
			Profile bare = new Profile(doc.DocumentElement);
			bare.Email = "dan@example.org";
			bare.Save();
			Assert.Equal("dan@example.org", doc.DocumentElement["email"].InnerText);
		}

		[Fact]
		public void DeleteAsksFirst()
		{
			MainApp app = new MainApp();
			OnDialog(f => ClickMenu(f, "OK"));
			app.addProfile();
			int afterNo = -1, afterYes = -1;
			OnDialog(login => {
				ListView list = Find<ListView>(login, l => true);
				list.Items[0].Selected = true;
				// Nested OnDialog snapshots the visible login form, so it picks only the
				// confirmation box opened by the delete entry, the third context item.
				OnDialog(box => box.DialogResult = DialogResult.No);
				list.ContextMenu.MenuItems[2].PerformClick();
				afterNo = list.Items.Count;
				list.Items[0].Selected = true;
				OnDialog(box => box.DialogResult = DialogResult.Yes);
				list.ContextMenu.MenuItems[2].PerformClick();
				afterYes = list.Items.Count;
				// Cancelling the login makes ShowLogin return null.
				login.DialogResult = DialogResult.Cancel;
			});

			Assert.Null(app.ShowLogin());
			Assert.Equal(1, afterNo);
			Assert.Equal(0, afterYes);
		}

		[Fact]
		public void EditProfileWritesOnOKOnlyAndViewIsReadOnly()
		{
			MainApp app = new MainApp();
			User user = new User(5, "Bob");
			user.Email = "bob@example.org";

			// Text boxes are found by their current text, since the test has no other handle on
			// the controls.
			OnDialog(f => { Find<TextBox>(f, t => t.Text == "Bob").Text = "Robert"; ClickMenu(f, "OK"); });
			Assert.Equal(DialogResult.OK, app.editProfile(user));
			Assert.Equal("Robert", user.name);

			OnDialog(f => { Find<TextBox>(f, t => t.Text == "bob@example.org").Text = "x"; ClickMenu(f, "Cancel"); });
			Assert.Equal(DialogResult.Cancel, app.editProfile(user));
			Assert.Equal("bob@example.org", user.Email);

			bool readOnly = false;
			OnDialog(f => { readOnly = Find<TextBox>(f, t => t.Text == "Robert").ReadOnly; ClickMenu(f, "OK"); });
			app.viewProfile(user);
			Assert.True(readOnly);
		}
	}
}
