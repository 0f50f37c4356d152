/*
 * Main window shown after login, with three tabs: users in the session, applications that can
 * start a space, and spaces the current profile belongs to. FormList_Load fills the application
 * list and the state combo, prepares the connection and asks for a login profile, then either
 * connects or posts an exit. refresh rebuilds the user and space lists from mainApp.Session and
 * enables the tabs. The users, spaces and apps lists are filled in the same order as their
 * ListView rows, so each handler turns SelectedIndices[0] straight into the matching object.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Proximate.Applications;
using Proximate.GUI;
using Proximate.Framework;
using Proximate.Messaging;

namespace Proximate.GUI
{
    public class FormList : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel panelTitle;
        private System.Windows.Forms.ComboBox comboBoxState;
		private System.Windows.Forms.ToolBar toolBar;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageUsers;
        private System.Windows.Forms.TabPage tabPageSpaces;
        private System.Windows.Forms.TabPage tabPageApplications;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.ListView listMates;
        private System.Windows.Forms.ImageList imgListAvatars;
        private System.Windows.Forms.ListView listApps;
        private System.Windows.Forms.ImageList imgListApps;
		private System.Windows.Forms.ListView listSpaces;
        private System.Windows.Forms.ContextMenu menuMates;
        private System.Windows.Forms.ContextMenu menuApps;
        private System.Windows.Forms.ContextMenu menuSpaces;
		private MainApp mainApp;
		/// <summary>
		/// Keys are application ids and values are int positions in imgListApps. updateAppList
		/// fills it and refresh reads it so a space row shows its application's icon.
		/// </summary>
		private Hashtable appIconIndices;
		/// <summary>
		/// Row i of listMates is users[i]; each refresh replaces it with a new list.
		/// </summary>
		private ArrayList users;
		private ArrayList spaces;
        private System.Windows.Forms.MenuItem menuEditProfile;
        private System.Windows.Forms.MenuItem menuAbout;
        private System.Windows.Forms.MenuItem menuExit;
        private System.Windows.Forms.MenuItem menuProfile;
        private System.Windows.Forms.MenuItem menuCreateSpace;
        private System.Windows.Forms.MenuItem menuSpaceInfo;
        private System.Windows.Forms.MenuItem menuOpenSpace;
        private System.Windows.Forms.MenuItem menuManageSpace;
        private System.Windows.Forms.MenuItem menuLeaveSpace;
		private ArrayList apps;

        public FormList(MainApp mainApp)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.mainApp = mainApp;
			users = new ArrayList();
			spaces = new ArrayList();
			apps = new ArrayList();
			appIconIndices = new Hashtable();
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
            this.panelTitle = new System.Windows.Forms.Panel();
            this.comboBoxState = new System.Windows.Forms.ComboBox();
            this.lblUser = new System.Windows.Forms.Label();
            this.toolBar = new System.Windows.Forms.ToolBar();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageUsers = new System.Windows.Forms.TabPage();
            this.listMates = new System.Windows.Forms.ListView();
            this.menuMates = new System.Windows.Forms.ContextMenu();
            this.menuProfile = new System.Windows.Forms.MenuItem();
            this.imgListAvatars = new System.Windows.Forms.ImageList();
            this.tabPageApplications = new System.Windows.Forms.TabPage();
            this.listApps = new System.Windows.Forms.ListView();
            this.menuApps = new System.Windows.Forms.ContextMenu();
            this.menuCreateSpace = new System.Windows.Forms.MenuItem();
            this.menuSpaceInfo = new System.Windows.Forms.MenuItem();
            this.imgListApps = new System.Windows.Forms.ImageList();
            this.tabPageSpaces = new System.Windows.Forms.TabPage();
            this.listSpaces = new System.Windows.Forms.ListView();
            this.menuSpaces = new System.Windows.Forms.ContextMenu();
            this.menuOpenSpace = new System.Windows.Forms.MenuItem();
            this.menuManageSpace = new System.Windows.Forms.MenuItem();
            this.menuLeaveSpace = new System.Windows.Forms.MenuItem();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuEditProfile = new System.Windows.Forms.MenuItem();
            this.menuAbout = new System.Windows.Forms.MenuItem();
            this.menuExit = new System.Windows.Forms.MenuItem();
            // 
            // panelTitle
            // 
            this.panelTitle.BackColor = System.Drawing.Color.LightSteelBlue;
            this.panelTitle.Controls.Add(this.comboBoxState);
            this.panelTitle.Controls.Add(this.lblUser);
            this.panelTitle.Location = new System.Drawing.Point(0, -1);
            this.panelTitle.Size = new System.Drawing.Size(240, 33);
            // 
            // comboBoxState
            // 
            this.comboBoxState.Location = new System.Drawing.Point(136, 8);
            this.comboBoxState.Size = new System.Drawing.Size(96, 21);
            this.comboBoxState.SelectedIndexChanged += new System.EventHandler(this.comboBoxState_SelectedIndexChanged);
            // 
            // lblUser
            // 
            this.lblUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.lblUser.Location = new System.Drawing.Point(8, 8);
            this.lblUser.Size = new System.Drawing.Size(128, 24);
            this.lblUser.Text = "Connecting...";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tabControl1);
            this.panel1.Location = new System.Drawing.Point(0, 32);
            this.panel1.Size = new System.Drawing.Size(240, 240);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageUsers);
            this.tabControl1.Controls.Add(this.tabPageApplications);
            this.tabControl1.Controls.Add(this.tabPageSpaces);
            this.tabControl1.Enabled = false;
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(240, 240);
            // 
            // tabPageUsers
            // 
            this.tabPageUsers.Controls.Add(this.listMates);
            this.tabPageUsers.Location = new System.Drawing.Point(4, 4);
            this.tabPageUsers.Size = new System.Drawing.Size(232, 214);
            this.tabPageUsers.Text = "Users";
            // 
            // listMates
            // 
            this.listMates.ContextMenu = this.menuMates;
            this.listMates.LargeImageList = this.imgListAvatars;
            this.listMates.Size = new System.Drawing.Size(232, 216);
            this.listMates.SmallImageList = this.imgListAvatars;
            this.listMates.View = System.Windows.Forms.View.List;
            this.listMates.ItemActivate += new System.EventHandler(this.listMates_ItemActivate);
            // 
            // menuMates
            // 
            this.menuMates.MenuItems.Add(this.menuProfile);
            // 
            // menuProfile
            // 
            this.menuProfile.Text = "Profile...";
            this.menuProfile.Click += new System.EventHandler(this.menuProfile_Click);
            // 
            // imgListAvatars
            // 
            this.imgListAvatars.ImageSize = new System.Drawing.Size(24, 24);
            // 
            // tabPageApplications
            // 
            this.tabPageApplications.Controls.Add(this.listApps);
            this.tabPageApplications.Location = new System.Drawing.Point(4, 4);
            this.tabPageApplications.Size = new System.Drawing.Size(232, 214);
            this.tabPageApplications.Text = "Create a space...";
            // 
            // listApps
            // 
            this.listApps.ContextMenu = this.menuApps;
            this.listApps.LargeImageList = this.imgListApps;
            this.listApps.Size = new System.Drawing.Size(232, 216);
            this.listApps.SmallImageList = this.imgListApps;
            this.listApps.View = System.Windows.Forms.View.List;
            this.listApps.ItemActivate += new System.EventHandler(this.listApps_ItemActivate);
            // 
            // menuApps
            // 
            this.menuApps.MenuItems.Add(this.menuCreateSpace);
            this.menuApps.MenuItems.Add(this.menuSpaceInfo);
            // 
            // menuCreateSpace
            // 
            this.menuCreateSpace.Text = "Create a new space...";
            this.menuCreateSpace.Click += new System.EventHandler(this.menuCreateSpace_Click);
            // 
            // menuSpaceInfo
            // 
            this.menuSpaceInfo.Text = "About...";
            this.menuSpaceInfo.Click += new System.EventHandler(this.menuSpaceInfo_Click);
            // 
            // imgListApps
            // 
            this.imgListApps.ImageSize = new System.Drawing.Size(32, 32);
            // 
            // tabPageSpaces
            // 
            this.tabPageSpaces.Controls.Add(this.listSpaces);
            this.tabPageSpaces.Location = new System.Drawing.Point(4, 4);
            this.tabPageSpaces.Size = new System.Drawing.Size(232, 214);
            this.tabPageSpaces.Text = "Existing spaces";
            // 
            // listSpaces
            // 
            this.listSpaces.ContextMenu = this.menuSpaces;
            this.listSpaces.LargeImageList = this.imgListApps;
            this.listSpaces.Size = new System.Drawing.Size(232, 216);
            this.listSpaces.SmallImageList = this.imgListApps;
            this.listSpaces.View = System.Windows.Forms.View.List;
            this.listSpaces.ItemActivate += new System.EventHandler(this.listSpaces_ItemActivate);
            // 
            // menuSpaces
            // 
            this.menuSpaces.MenuItems.Add(this.menuOpenSpace);
            this.menuSpaces.MenuItems.Add(this.menuManageSpace);
            this.menuSpaces.MenuItems.Add(this.menuLeaveSpace);
            // 
            // menuOpenSpace
            // 
            this.menuOpenSpace.Text = "Open...";
            this.menuOpenSpace.Click += new System.EventHandler(this.menuOpenSpace_Click);
            // 
            // menuManageSpace
            // 
            this.menuManageSpace.Text = "Manage...";
            this.menuManageSpace.Click += new System.EventHandler(this.menuManageSpace_Click);
            // 
            // menuLeaveSpace
            // 
            this.menuLeaveSpace.Text = "Leave";
            this.menuLeaveSpace.Click += new System.EventHandler(this.menuLeaveSpace_Click);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuEditProfile);
            this.mainMenu1.MenuItems.Add(this.menuAbout);
            this.mainMenu1.MenuItems.Add(this.menuExit);
            // 
            // menuEditProfile
            // 
            this.menuEditProfile.Text = "Edit profile...";
            this.menuEditProfile.Click += new System.EventHandler(this.menuEditProfile_Click);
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
            // FormList
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panelTitle);
            this.Controls.Add(this.toolBar);
            this.Menu = this.mainMenu1;
            this.Text = "proxiMate";
            this.Load += new System.EventHandler(this.FormList_Load);

        }
        #endregion
		
		/// <summary>
		/// Has the EventHandler signature, so it can be passed as a delegate. The tab control is
		/// disabled at design time and is first enabled here.
		/// </summary>
		public void refresh(object o, EventArgs earg)
		{
			tabControl1.Enabled = true;
			Profile profile = (Profile) mainApp.Session.getProfile();
			// The combo only holds states below STATE_DISCONNECTED, so a disconnected profile has
			// no entry to select and is skipped.
			if (profile != null && profile.State != UserState.STATE_DISCONNECTED) {
				lblUser.Text = profile.name;
				// Setting SelectedIndex raises comboBoxState_SelectedIndexChanged, which returns
				// early because the state already equals the index, so no broadcast follows.
				comboBoxState.SelectedIndex = (int) profile.State;
			}

			listMates.Items.Clear();
			// Avatar images are cleared along with the rows because ImageIndex values are
			// positions in this list. A user without an avatar gets no ImageIndex.
			imgListAvatars.Images.Clear();
			users = new ArrayList();
			// The session is enumerated while holding mainApp's monitor, so this runs one at a
			// time with any other code that locks mainApp.
			lock (mainApp) {
				IDictionaryEnumerator usersEnum = 
					mainApp.Session.GetEnumerator();
				while (usersEnum.MoveNext()) {
					DictionaryEntry entry = (DictionaryEntry) usersEnum.Current;

					User user = (User) entry.Value;

					ListViewItem item = new ListViewItem(
						user.name +
						" [" + UserStateLabels.ToLabel(user.State) + "]"
					);
					listMates.Items.Add(item);

					Bitmap avatar = user.GetBitmapAvatar();
					if (avatar != null) {
						imgListAvatars.Images.Add(avatar);
						// The bitmap just added is the last one, so its index is Count - 1. With
						// two avatars already in the list, this item gets index 2.
						item.ImageIndex = imgListAvatars.Images.Count - 1;
					}

					users.Add(user);
				}
			}

			listSpaces.Items.Clear();
			spaces = new ArrayList();
			lock (mainApp)
			{
				IDictionaryEnumerator spacesEnum = mainApp.Session.getSpacesEnumerator();
				while (spacesEnum.MoveNext()) {
					Space space = (Space) spacesEnum.Value;

					// Only spaces whose member list contains the current profile are listed;
					// others are skipped and never enter spaces.
					if (space.isUserIn((User) mainApp.Session.getProfile()))
					{
						ListViewItem item = new ListViewItem(
							space.name +
							" [" + space.appId +"]"
						);
						listSpaces.Items.Add(item);
						
						spaces.Add(space);
						
						// A space whose application id has no recorded icon keeps its default
						// image.
						if (appIconIndices.ContainsKey(space.appId))
							item.ImageIndex = (int) appIconIndices[space.appId];
					}
				}
			}
		}
		
		/// <summary>
		/// Rebuilds listApps and apps from the enumerator. Each icon is appended to imgListApps,
		/// and its position is stored under the app id for refresh to use.
		/// </summary>
		public void updateAppList(IDictionaryEnumerator appsEnum)
		{
			listApps.Items.Clear();
			apps = new ArrayList();
			while (appsEnum.MoveNext()) {
				AppFactoryStub app = (AppFactoryStub) appsEnum.Value;

				AppInfo appInfo = app.GetAppInfo();
				
				ListViewItem item = new ListViewItem("New " + appInfo.title + "...");
				listApps.Items.Add(item);

				Image icon = app.GetIcon();
				if (icon != null) {
					imgListApps.Images.Add(icon);
					item.ImageIndex = imgListApps.Images.Count - 1;
					
					// Keyed by appInfo.id, the same value refresh looks up through space.appId.
					appIconIndices.Add(appInfo.id, item.ImageIndex);
				}
				
				apps.Add(app);
			}
		}

		private void menuEditProfile_Click(object sender, System.EventArgs e)
		{
			mainApp.Session.editProfile();
		}

		private struct StateItem 
		{
			public string label;
			public UserState state;

			public StateItem(string label, UserState state) 
			{
				this.label = label;
				this.state = state;
			}
		}

		/// <summary>
		/// The application list is built first so appIconIndices is ready before any refresh draws
		/// space rows.
		/// </summary>
		private void FormList_Load(object sender, System.EventArgs e)
		{
			mainApp.Console.WriteLine("GUI: FormList_Load");
			updateAppList(mainApp.AppsEnumerator);
			comboBoxState.Items.Clear();
			// Adds one label for each UserState value from 0 up to STATE_DISCONNECTED, exclusive,
			// so combo index i stands for (UserState) i.
			for (int i = 0; i < (int) UserState.STATE_DISCONNECTED; i++)
				comboBoxState.Items.Add(UserStateLabels.ToLabel((UserState) i));

			mainApp.prepareConnection();
			
			mainApp.Console.WriteLine("GUI: Profile selection...");
			// A null profile from ShowLogin means no profile was chosen.
			Profile profile = mainApp.ShowLogin();
			if (profile == null) {
				mainApp.Console.WriteLine("GUI: Exiting Proximate");
				// BeginInvoke posts menuExit_Click to the message queue, so Application.Exit runs
				// after this Load handler has returned.
				BeginInvoke(new EventHandler(menuExit_Click));
				return;
			} else {
				mainApp.Console.WriteLine("GUI: Logging in...");
				mainApp.connect(profile);
			}
		}
		
		private void menuExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void comboBoxState_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int i = comboBoxState.SelectedIndex;

			// Skips the change when there is no profile yet or when the index already matches, as
			// it does after refresh sets it.
			if (mainApp.Session.getProfile() == null || (int) mainApp.Session.getProfile().State == i)
				return;

			mainApp.Session.getProfile().State = (UserState) i;
			mainApp.Session.broadcastProfile();
		}

		private void menuProfile_Click(object sender, System.EventArgs e)
		{
			// Needs exactly one selected row; that row's index picks the User from users.
			if (listMates.SelectedIndices.Count != 1)
				return;

			int i  = listMates.SelectedIndices[0];
			User user = (User) users[i];

			mainApp.viewProfile(user);
		}

		private void menuCreateSpace_Click(object sender, System.EventArgs e)
		{
			// Shares one path with double-click activation, including the single-selection check.
			listApps_ItemActivate(this, null);
		}

		private void menuSpaceInfo_Click(object sender, System.EventArgs e)
		{
			if (listApps.SelectedIndices.Count != 1)
				return;

			int i  = listApps.SelectedIndices[0];
			AppFactoryStub app = (AppFactoryStub) apps[i];

			AppInfo info = app.GetAppInfo();

			string message = "Title: " + info.title;
			message += "\nId: " + info.id;
			message += "\nVersion: " + info.version;
			message += "\nAuthor: " + info.author;
			message += "\nDescription: " + info.description;

			MessageBox.Show(
				message,
				"About Proximate Application...",
				MessageBoxButtons.OK,
				MessageBoxIcon.Information,
				MessageBoxDefaultButton.Button1
			);
		}

		private void menuOpenSpace_Click(object sender, System.EventArgs e)
		{
			listSpaces_ItemActivate(this, null);
		}

		private void menuManageSpace_Click(object sender, System.EventArgs e)
		{
			if (listSpaces.SelectedIndices.Count != 1)
				return;

			int i  = listSpaces.SelectedIndices[0];
			Space space = (Space) spaces[i];

			space.manageUserList();
		}

		private void menuLeaveSpace_Click(object sender, System.EventArgs e)
		{
			if (listSpaces.SelectedIndices.Count != 1)
				return;

			int i  = listSpaces.SelectedIndices[0];
			Space space = (Space) spaces[i];

			space.leave();
		}

		private void listMates_ItemActivate(object sender, System.EventArgs e)
		{
			menuProfile_Click(this, null);
		}

		/// <summary>
		/// Starts a space named "A new &lt;title&gt; space" for the selected application's id, then
		/// clears the list's selection.
		/// </summary>
		private void listApps_ItemActivate(object sender, System.EventArgs e)
		{
			if (listApps.SelectedIndices.Count != 1) return;

			int i  = listApps.SelectedIndices[0];
			AppFactoryStub app = (AppFactoryStub) apps[i];

			mainApp.Session.createSpace(
				"A new " + app.GetAppInfo().title + " space",
				app.GetAppInfo().id
			);

			unselectAllItems(listApps.Items);
		}

		/// <summary>
		/// Each element is cast to ListViewItem, so items must hold only ListViewItems.
		/// </summary>
		private static void unselectAllItems(IEnumerable items)
		{
			foreach (ListViewItem item in items)
				item.Selected = false;
		}

		/// <summary>
		/// Activates the Space at the same index as the selected row, then clears the selection.
		/// </summary>
		private void listSpaces_ItemActivate(object sender, System.EventArgs e)
		{
			if (listSpaces.SelectedIndices.Count != 1)
				return;

			int i = listSpaces.SelectedIndices[0];
			Space space = (Space) spaces[i];

			space.activate();
			
			unselectAllItems(listSpaces.Items);
		}

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			mainApp.ShowAbout();
		}
	}
}
