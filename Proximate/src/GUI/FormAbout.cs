/*
 * Shows a fixed-size About dialog with a title band and a short description, closed by its only
 * menu item.
 */
using System;
using System.Windows.Forms;

namespace Proximate.GUI
{
	/// <summary>
	/// About proxiMate
	/// </summary>
	public class FormAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panelTitle;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelAbout;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuOK;

		public FormAbout()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			this.labelAbout = new System.Windows.Forms.Label();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuOK = new System.Windows.Forms.MenuItem();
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
			this.labelTitle.Text = "proxiMate";
			// 
			// labelAbout
			// 
			this.labelAbout.Location = new System.Drawing.Point(8, 40);
			this.labelAbout.Size = new System.Drawing.Size(224, 120);
			this.labelAbout.Text = "The proximity messenger.\n\nSee who is around you, share your profile, and open spaces with them to use an application together.";
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.menuOK);
			// 
			// menuOK
			// 
			this.menuOK.Text = "OK";
			this.menuOK.Click += new System.EventHandler(this.menuOK_Click);
			// 
			// FormAbout
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Controls.Add(this.labelAbout);
			this.Controls.Add(this.panelTitle);
			this.Menu = this.mainMenu;
			this.Text = "About proxiMate";

		}
		#endregion

		private void menuOK_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult on a modal form ends ShowDialog, which then returns OK to
			// whoever opened the dialog.
			DialogResult = DialogResult.OK;
		}
	}
}
