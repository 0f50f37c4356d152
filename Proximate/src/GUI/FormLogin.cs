/*
 * Modal profile picker. AskProfile keeps the caller's IList, draws it into listViewProfiles and
 * shows the form with ShowDialog. Handlers close the dialog by setting DialogResult: OK for select
 * or double-click, Cancel for Exit. New, edit and delete act on the profiles and then redraw the
 * list from that same IList.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Proximate.GUI
{
	public class FormLogin : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ImageList imagesAvatars;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panelTitle;
		private System.Windows.Forms.MainMenu mainMenu;
		/// <summary>
		/// Row i of listViewProfiles is profiles[i], because updateProfileList adds rows in list
		/// order.
		/// </summary>
		private IList profiles;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.ListView listViewProfiles;
		private System.Windows.Forms.MenuItem menuNewProfile;
		private System.Windows.Forms.MenuItem menuAbout;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.MenuItem menuSelectProfile;
		private System.Windows.Forms.MenuItem menuEditProfile;
		private System.Windows.Forms.MenuItem menuDeleteProfile;

		private MainApp mainApp;
		
		public FormLogin(MainApp mainApp)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.mainApp = mainApp;
		}
		
		public Proximate.Framework.Profile AskProfile(IList profiles)
		{
			this.profiles = profiles;

			updateProfileList();
			this.ShowDialog();
			
			Proximate.Framework.Profile selectedProfile = null;

			// Returns null when the dialog closed with anything but OK, such as Exit's Cancel, or
			// when no row is selected.
			if (this.DialogResult != DialogResult.OK || listViewProfiles.SelectedIndices.Count == 0)
			{
			}
			else
			{
				int i = listViewProfiles.SelectedIndices[0];
				selectedProfile = (Proximate.Framework.Profile) profiles[i];
	
				mainApp.Console.WriteLine("GUI: profile selected " + selectedProfile.name);
			}
			
			return selectedProfile;
		}
		
		public void updateProfileList()
		{
			listViewProfiles.Items.Clear();
			// Avatar images are cleared with the rows because ImageIndex values are positions in
			// this list.
			imagesAvatars.Images.Clear();

			foreach (Proximate.Framework.Profile profile in profiles) {
				ListViewItem item = new ListViewItem(
					profile.name
				);
				
				listViewProfiles.Items.Add(item);

				Bitmap avatar = profile.GetBitmapAvatar();
				if (avatar != null) {
					imagesAvatars.Images.Add(avatar);
					item.ImageIndex = imagesAvatars.Images.Count - 1;
				}				
			}			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.imagesAvatars = new System.Windows.Forms.ImageList();
			this.label1 = new System.Windows.Forms.Label();
			this.panelTitle = new System.Windows.Forms.Panel();
			this.listViewProfiles = new System.Windows.Forms.ListView();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuSelectProfile = new System.Windows.Forms.MenuItem();
			this.menuEditProfile = new System.Windows.Forms.MenuItem();
			this.menuDeleteProfile = new System.Windows.Forms.MenuItem();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuNewProfile = new System.Windows.Forms.MenuItem();
			this.menuAbout = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();
			// 
			// imagesAvatars
			// 
			this.imagesAvatars.ImageSize = new System.Drawing.Size(48, 48);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Size = new System.Drawing.Size(128, 24);
			this.label1.Text = "Select your profile";
			// 
			// panelTitle
			// 
			this.panelTitle.BackColor = System.Drawing.Color.LightSteelBlue;
			this.panelTitle.Controls.Add(this.label1);
			this.panelTitle.Size = new System.Drawing.Size(240, 32);
			// 
			// listViewProfiles
			// 
			this.listViewProfiles.ContextMenu = this.contextMenu1;
			this.listViewProfiles.LargeImageList = this.imagesAvatars;
			this.listViewProfiles.Location = new System.Drawing.Point(8, 40);
			this.listViewProfiles.Size = new System.Drawing.Size(224, 224);
			this.listViewProfiles.SmallImageList = this.imagesAvatars;
			this.listViewProfiles.View = System.Windows.Forms.View.List;
			this.listViewProfiles.ItemActivate += new System.EventHandler(this.listViewProfiles_ItemActivate);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.Add(this.menuSelectProfile);
			this.contextMenu1.MenuItems.Add(this.menuEditProfile);
			this.contextMenu1.MenuItems.Add(this.menuDeleteProfile);
			// 
			// menuSelectProfile
			// 
			this.menuSelectProfile.Text = "Select";
			this.menuSelectProfile.Click += new System.EventHandler(this.menuSelectProfile_Click);
			// 
			// menuEditProfile
			// 
			this.menuEditProfile.Text = "Edit...";
			this.menuEditProfile.Click += new System.EventHandler(this.menuEditProfile_Click);
			// 
			// menuDeleteProfile
			// 
			this.menuDeleteProfile.Text = "Delete";
			this.menuDeleteProfile.Click += new System.EventHandler(this.menuDeleteProfile_Click);
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuNewProfile);
			this.mainMenu.MenuItems.Add(this.menuAbout);
			this.mainMenu.MenuItems.Add(this.menuExit);
			// 
			// menuNewProfile
			// 
			this.menuNewProfile.Text = "New profile...";
			this.menuNewProfile.Click += new System.EventHandler(this.menuNewProfile_Click);
			// 
			// menuAbout
			// 
			this.menuAbout.Text = "Proximate?";
			this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
			// 
			// menuExit
			// 
			this.menuExit.Text = "Exit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// FormLogin
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Controls.Add(this.listViewProfiles);
			this.Controls.Add(this.panelTitle);
			this.Menu = this.mainMenu;
			this.Text = "proxiMate Login";

		}
		#endregion

		/// <summary>
		/// The redraw reads profiles again, so the list shows whatever addProfile left in it.
		/// </summary>
		private void menuNewProfile_Click(object sender, System.EventArgs e)
		{
			Proximate.Framework.Profile profile = mainApp.addProfile();
			if (profile != null)
				updateProfileList();
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult on the modal form closes it, and AskProfile then returns null.
			DialogResult = DialogResult.Cancel;
		}

		private void menuDeleteProfile_Click(object sender, System.EventArgs e)
		{
			if (listViewProfiles.SelectedIndices.Count != 1)
				return;

			int i = listViewProfiles.SelectedIndices[0];
			Proximate.Framework.Profile profile = 
				(Proximate.Framework.Profile) profiles[i];
			
			// Button2 makes No the default answer. The profile is removed only on Yes.
			if (DialogResult.Yes == MessageBox.Show(
				"Are you sure you want to delete the profile '" + profile.name + "' ?",
				"Proximate",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question,
				MessageBoxDefaultButton.Button2)
			) {
				// Removes the profile from the IList passed to AskProfile, so the caller's
				// collection loses it as well.
				profiles.Remove(profile);
				updateProfileList();
			}
		}

		private void menuEditProfile_Click(object sender, System.EventArgs e)
		{
			if (listViewProfiles.SelectedIndices.Count != 1)
				return;

			int i = listViewProfiles.SelectedIndices[0];
			Proximate.Framework.Profile profile =
				(Proximate.Framework.Profile) profiles[i];
				
			mainApp.editProfile(profile);
			
			updateProfileList();
		}

		private void menuSelectProfile_Click(object sender, System.EventArgs e)
		{
			if (listViewProfiles.SelectedIndices.Count != 1)
				return;
			
			// Closing with OK lets AskProfile read the selected index and return that profile.
			DialogResult = DialogResult.OK;
		}

		private void listViewProfiles_ItemActivate(object sender, System.EventArgs e)
		{
			if (listViewProfiles.SelectedIndices.Count != 1)
				return;

			DialogResult = DialogResult.OK;
		}

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			mainApp.ShowAbout();
		}
	}
}
