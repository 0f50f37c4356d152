/*
 * Shows one user's name, e-mail, info and avatar in a modal dialog, either editable or read-only.
 * EditProfile and ViewProfile both go through ShowProfile, which fills the controls from the user,
 * sets the mode and blocks in ShowDialog. The user and any avatar file picked meanwhile are held
 * in fields until menuOK_Click copies them back, and only in edit mode. Cancel closes without
 * touching the user. The same form can be shown again, since ShowProfile resets its state each
 * time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Proximate.Applications;

namespace Proximate.GUI
{
	/// <summary>
	/// Edit a profile, or view a user's profile read-only
	/// </summary>
	public class FormEditProfile : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panelTitle;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.PictureBox pictureAvatar;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textName;
		private System.Windows.Forms.Label labelEmail;
		private System.Windows.Forms.TextBox textEmail;
		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.TextBox textInfo;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuOK;
		private System.Windows.Forms.MenuItem menuAvatar;
		private System.Windows.Forms.MenuItem menuCancel;

		/// <summary>
		/// Set for the dialog in progress; avatarFileName stays null unless a picture was chosen
		/// during this showing.
		/// </summary>
		private MainApp mainApp;
		private IUser user;
		private string avatarFileName;

		public FormEditProfile(MainApp mainApp)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.mainApp = mainApp;
		}

		/// <summary>
		/// Edit a profile: OK writes the values back to the user, Cancel leaves it as it was
		/// </summary>
		/// <param name="user">The user to edit</param>
		/// <returns>The dialog result</returns>
		public DialogResult EditProfile(IUser user)
		{
			return ShowProfile(user, "Edit profile", false);
		}

		/// <summary>
		/// View a user's profile, read-only
		/// </summary>
		/// <param name="user">The user to show</param>
		/// <returns>The dialog result</returns>
		public DialogResult ViewProfile(IUser user)
		{
			return ShowProfile(user, "Profile", true);
		}

		private DialogResult ShowProfile(IUser user, string title, bool readOnly)
		{
			this.user = user;
			// Cleared so that a picture chosen in an earlier showing is not applied on this one's
			// OK.
			avatarFileName = null;
			labelTitle.Text = title;
			textName.Text = user.name;
			textEmail.Text = user.Email;
			textInfo.Text = user.Info;
			// The name box's ReadOnly flag is what menuOK_Click later reads to tell edit mode from
			// view mode.
			textName.ReadOnly = textEmail.ReadOnly = textInfo.ReadOnly = readOnly;
			menuAvatar.Enabled = !readOnly;
			pictureAvatar.Image = user.GetBitmapAvatar();
			return ShowDialog();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelTitle = new System.Windows.Forms.Panel();
			this.labelTitle = new System.Windows.Forms.Label();
			this.pictureAvatar = new System.Windows.Forms.PictureBox();
			this.labelName = new System.Windows.Forms.Label();
			this.textName = new System.Windows.Forms.TextBox();
			this.labelEmail = new System.Windows.Forms.Label();
			this.textEmail = new System.Windows.Forms.TextBox();
			this.labelInfo = new System.Windows.Forms.Label();
			this.textInfo = new System.Windows.Forms.TextBox();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuOK = new System.Windows.Forms.MenuItem();
			this.menuAvatar = new System.Windows.Forms.MenuItem();
			this.menuCancel = new System.Windows.Forms.MenuItem();
			// 
			// panelTitle
			// 
			this.panelTitle.BackColor = System.Drawing.Color.LightSteelBlue;
			this.panelTitle.Controls.Add(this.labelTitle);
			this.panelTitle.Size = new System.Drawing.Size(240, 32);
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.labelTitle.Location = new System.Drawing.Point(8, 8);
			this.labelTitle.Size = new System.Drawing.Size(224, 24);
			// 
			// pictureAvatar
			// 
			this.pictureAvatar.Location = new System.Drawing.Point(8, 40);
			this.pictureAvatar.Size = new System.Drawing.Size(48, 48);
			this.pictureAvatar.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(64, 40);
			this.labelName.Size = new System.Drawing.Size(168, 16);
			this.labelName.Text = "Name";
			// 
			// textName
			// 
			this.textName.Location = new System.Drawing.Point(64, 58);
			this.textName.Size = new System.Drawing.Size(168, 20);
			// 
			// labelEmail
			// 
			this.labelEmail.Location = new System.Drawing.Point(8, 96);
			this.labelEmail.Size = new System.Drawing.Size(224, 16);
			this.labelEmail.Text = "E-mail";
			// 
			// textEmail
			// 
			this.textEmail.Location = new System.Drawing.Point(8, 112);
			this.textEmail.Size = new System.Drawing.Size(224, 20);
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(8, 140);
			this.labelInfo.Size = new System.Drawing.Size(224, 16);
			this.labelInfo.Text = "Info";
			// 
			// textInfo
			// 
			this.textInfo.Location = new System.Drawing.Point(8, 156);
			this.textInfo.Multiline = true;
			this.textInfo.Size = new System.Drawing.Size(224, 88);
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuOK);
			this.mainMenu.MenuItems.Add(this.menuAvatar);
			this.mainMenu.MenuItems.Add(this.menuCancel);
			// 
			// menuOK
			// 
			this.menuOK.Text = "OK";
			this.menuOK.Click += new System.EventHandler(this.menuOK_Click);
			// 
			// menuAvatar
			// 
			this.menuAvatar.Text = "Avatar...";
			this.menuAvatar.Click += new System.EventHandler(this.menuAvatar_Click);
			// 
			// menuCancel
			// 
			this.menuCancel.Text = "Cancel";
			this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
			// 
			// FormEditProfile
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Controls.Add(this.textName);
			this.Controls.Add(this.textEmail);
			this.Controls.Add(this.textInfo);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.labelEmail);
			this.Controls.Add(this.labelInfo);
			this.Controls.Add(this.pictureAvatar);
			this.Controls.Add(this.panelTitle);
			this.Menu = this.mainMenu;
			this.Text = "proxiMate Profile";

		}
		#endregion

		private void menuOK_Click(object sender, System.EventArgs e)
		{
			// In view mode the whole block is skipped and OK only closes the dialog.
			if (!textName.ReadOnly) {
				user.name = textName.Text;
				user.Email = textEmail.Text;
				user.Info = textInfo.Text;
				// The chosen file is read into the user only here, so Cancel after picking a
				// picture leaves the user's avatar unchanged even though the preview showed the
				// new one.
				if (avatarFileName != null)
					user.LoadAvatar(avatarFileName);
			}
			DialogResult = DialogResult.OK;
		}

		private void menuAvatar_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Pictures|*.bmp;*.gif;*.jpg;*.png";
			if (dialog.ShowDialog() == DialogResult.OK) {
				avatarFileName = dialog.FileName;
				// The preview image is about to be replaced, so the old one is disposed first.
				if (pictureAvatar.Image != null)
					pictureAvatar.Image.Dispose();
				using (Bitmap picked = new Bitmap(avatarFileName))
					pictureAvatar.Image = new Bitmap(picked); // a copy, so the file is not kept open
			}
			dialog.Dispose();
		}

		private void menuCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}
	}
}
