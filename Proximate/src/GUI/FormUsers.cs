/*
 * A modal dialog for editing which users belong to a room. The left list shows session users who
 * are not in the room, and the right list shows the room's members; '>' and '<', or activating an
 * item, move the selected users across. Setting the room property rebuilds both lists from the
 * session and the room under their locks, keeping one ListViewItem per user id so the same item
 * moves between lists. Each move updates the lists, the item-to-user tables and the Room itself at
 * once, so changes apply immediately rather than on OK. When the dialog closes, the room name
 * typed in the title box is copied back into the room.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

using Proximate.Framework;

namespace Proximate.GUI
{
	public class FormUsers : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panelTitle;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ImageList imagesAvatars;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textRoomName;
	
		Room m_room;
		Session session;
		/// <summary>
		/// allUsers and roomUsers map a ListViewItem to its User for the left and right lists;
		/// userItem maps a user id to that user's single ListViewItem.
		/// </summary>
		Hashtable allUsers,roomUsers,userItem;
		private System.Windows.Forms.StatusBar statusBar;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.ListView listAllUsers;
		private System.Windows.Forms.ListView listRoomUsers;
		private System.Windows.Forms.Button butToRoom;
		private System.Windows.Forms.Button butFromRoom;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// Resets the tables, then assigning room runs refresh to fill both lists before the modal
		/// loop starts; the typed name is written back to the room whatever the dialog result is.
		/// </summary>
		public DialogResult ShowDialog(Room room)
		{
			session.getConsole().WriteLine("GUI: FormUsers.ShowDialog");
			init();
			this.room=room;
			DialogResult result =  base.ShowDialog();
			this.session.getConsole().WriteLine("GUI: FormUsers.ShowDialog end");
			m_room.name=this.textRoomName.Text;
			return result;
		}
		public FormUsers(Session session)
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();
			this.session=session;
			init();
		}
		public void init()
		{
			allUsers = Hashtable.Synchronized(new Hashtable());
			roomUsers = Hashtable.Synchronized(new Hashtable());
			userItem = new Hashtable();
		}
	
		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows Forms
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem();
			System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem();
			System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem();
			System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem();
			this.panelTitle = new System.Windows.Forms.Panel();
			this.textRoomName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.imagesAvatars = new System.Windows.Forms.ImageList();
			this.listView1 = new System.Windows.Forms.ListView();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.listAllUsers = new System.Windows.Forms.ListView();
			this.listRoomUsers = new System.Windows.Forms.ListView();
			this.butToRoom = new System.Windows.Forms.Button();
			this.butFromRoom = new System.Windows.Forms.Button();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			// 
			// panelTitle
			// 
			this.panelTitle.BackColor = System.Drawing.Color.LightSteelBlue;
			this.panelTitle.Controls.Add(this.textRoomName);
			this.panelTitle.Controls.Add(this.label2);
			this.panelTitle.Size = new System.Drawing.Size(240, 32);
			// 
			// textRoomName
			// 
			this.textRoomName.Location = new System.Drawing.Point(64, 8);
			this.textRoomName.MaxLength = 32;
			this.textRoomName.Size = new System.Drawing.Size(168, 20);
			this.textRoomName.Text = "room name";
			this.textRoomName.LostFocus += new System.EventHandler(this.textRoomName_LostFocus);
			this.textRoomName.GotFocus += new System.EventHandler(this.textRoomName_GotFocus);
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Size = new System.Drawing.Size(56, 24);
			this.label2.Text = "Room";
			// 
			// imagesAvatars
			// 
			this.imagesAvatars.ImageSize = new System.Drawing.Size(24, 24);
			// 
			// listView1
			// 
			listViewItem1.Text = "Nickname1";
			listViewItem2.Text = "Nickname2";
			listViewItem3.Text = "Nickname3";
			listViewItem4.Text = "Nickname4";
			this.listView1.Items.Add(listViewItem1);
			this.listView1.Items.Add(listViewItem2);
			this.listView1.Items.Add(listViewItem3);
			this.listView1.Items.Add(listViewItem4);
			this.listView1.LargeImageList = this.imagesAvatars;
			this.listView1.Location = new System.Drawing.Point(327, -68);
			this.listView1.Size = new System.Drawing.Size(232, 216);
			this.listView1.SmallImageList = this.imagesAvatars;
			this.listView1.View = System.Windows.Forms.View.LargeIcon;
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline);
			this.label3.Location = new System.Drawing.Point(0, 32);
			this.label3.Size = new System.Drawing.Size(112, 16);
			this.label3.Text = "All users";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline);
			this.label4.Location = new System.Drawing.Point(120, 32);
			this.label4.Size = new System.Drawing.Size(120, 16);
			this.label4.Text = "Room users";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 248);
			this.statusBar.Size = new System.Drawing.Size(240, 22);
			this.statusBar.Text = "xx + x users in this room";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			// 
			// listAllUsers
			// 
			this.listAllUsers.LargeImageList = this.imagesAvatars;
			this.listAllUsers.Location = new System.Drawing.Point(0, 48);
			this.listAllUsers.Size = new System.Drawing.Size(112, 200);
			this.listAllUsers.SmallImageList = this.imagesAvatars;
			this.listAllUsers.View = System.Windows.Forms.View.LargeIcon;
			this.listAllUsers.ItemActivate += new System.EventHandler(this.listAllUsers_ItemActivate);
			// 
			// listRoomUsers
			// 
			this.listRoomUsers.LargeImageList = this.imagesAvatars;
			this.listRoomUsers.Location = new System.Drawing.Point(128, 48);
			this.listRoomUsers.Size = new System.Drawing.Size(112, 200);
			this.listRoomUsers.SmallImageList = this.imagesAvatars;
			this.listRoomUsers.View = System.Windows.Forms.View.LargeIcon;
			this.listRoomUsers.ItemActivate += new System.EventHandler(this.listRoomUsers_ItemActivate);
			// 
			// butToRoom
			// 
			this.butToRoom.Location = new System.Drawing.Point(112, 112);
			this.butToRoom.Size = new System.Drawing.Size(16, 24);
			this.butToRoom.Text = ">";
			this.butToRoom.Click += new System.EventHandler(this.butToRoom_Click);
			// 
			// butFromRoom
			// 
			this.butFromRoom.Location = new System.Drawing.Point(112, 144);
			this.butFromRoom.Size = new System.Drawing.Size(16, 24);
			this.butFromRoom.Text = "<";
			this.butFromRoom.Click += new System.EventHandler(this.butFromRoom_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "OK";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// FormUsers
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Controls.Add(this.butFromRoom);
			this.Controls.Add(this.butToRoom);
			this.Controls.Add(this.listRoomUsers);
			this.Controls.Add(this.listAllUsers);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.panelTitle);
			this.Controls.Add(this.listView1);
			this.Menu = this.mainMenu1;
			this.Text = "proxiMate Room";

		}
		#endregion
		public Room room
		{
			set
			{
				m_room = value;
				refresh();
			}
			get
			{
				return m_room;
			}
		}
		/// <summary>
		/// Rebuilds everything from scratch: new tables, a cleared image list and cleared lists,
		/// then one pass over the session for non-members and one over the room for members.
		/// Avatars are appended in that order, so each item's ImageIndex is the last index at the
		/// moment its bitmap is added, and a user without a bitmap gets no image.
		/// </summary>
		private void refresh()
		{
			allUsers =Hashtable.Synchronized(new Hashtable());
			roomUsers =Hashtable.Synchronized(new Hashtable());
			userItem =new Hashtable();

			textRoomName.Text = m_room.name;

			// list all users
			imagesAvatars.Images.Clear();
			listAllUsers.Items.Clear();
			lock (session)
			{
				foreach(DictionaryEntry de in session)
				{
					User user = (User)de.Value;
					// Members are left out here and listed by the room pass below.
					if(!m_room.isUserIn(user))
					{
						// prepare a ListViewItem for the user
						ListViewItem item = new ListViewItem(user.name);
						// The item must be registered in userItem before addUserToList, which
						// looks it up by id.
						userItem[user.id]=item;
						// Add the user to the hashtable
						addUserToList(listAllUsers,allUsers,user);
						// prepare the avatar
						Bitmap bmp = user.GetBitmapAvatar();
						if(bmp!=null)
						{
							imagesAvatars.Images.Add(bmp);
							item.ImageIndex=imagesAvatars.Images.Count-1;
						}
					}
				}
			}

			// list users in the room
			listRoomUsers.Items.Clear();
			lock (m_room)
			{
				foreach(DictionaryEntry de in m_room)
				{
					User user = (User)de.Value;
					ListViewItem item = new ListViewItem(user.name);
					userItem[user.id]=item;
					// Add the user to the hashtable
					addUserToList(listRoomUsers,roomUsers,user);
					// prepare the avatar
					Bitmap bmp = user.GetBitmapAvatar();
					if(bmp!=null)
					{
						imagesAvatars.Images.Add(bmp);
						item.ImageIndex=imagesAvatars.Images.Count-1;
					}
				}
			}

			updateStatus();
		}

		/// <summary>
		/// Looks up the user's item by id, so userItem must already hold it; the item is appended
		/// to the list, mapped back to the user in the given table, and its position in the list is
		/// returned.
		/// </summary>
		private int addUserToList(ListView listView,Hashtable table,User user)
		{
			ListViewItem item = (ListViewItem)userItem[user.id];
			listView.Items.Add(item);
			table[item]=user;
			return item.Index;
		}
		/// <summary>
		/// Inverse of addUserToList: finds the user by item, then drops the item from the list and
		/// the table; the userItem entry is kept so the same item can be added to the other list.
		/// </summary>
		private User removeUserFromList(ListView listView,Hashtable table,ListViewItem item)
		{
			User user = (User)table[item];
			listView.Items.Remove(item);
			table.Remove(item);
			return user;
		}
		/// <summary>
		/// Shows the room's own count plus the difference from the right list, e.g. countUsers 3
		/// with 5 listed items gives '3 + 2 users in this room', with 2 listed gives '3 - 1 users
		/// in this room', and equal counts give just '3 users in this room'.
		/// </summary>
		private void updateStatus()
		{
			int extra = listRoomUsers.Items.Count - m_room.countUsers();
			statusBar.Text = "" + m_room.countUsers();
			if(extra>0)statusBar.Text+=" + " + extra;
			else if(extra<0)statusBar.Text+=" - " + Math.Abs(extra);
			statusBar.Text+=" users in this room";
		}
		private void moveToRoom()
		{
			if(listAllUsers.SelectedIndices.Count==0)
				MessageBox.Show("Select user(s) on the left list, then click on '>' to invite them to this room.","Proximate");
			else
			{
				// The selection is copied first because removing items from the list changes
				// SelectedItems while it is being enumerated.
				foreach(ListViewItem item in new ArrayList(listAllUsers.SelectedItems))
				{
					// remove the user from the list
					User user = removeUserFromList(listAllUsers,allUsers,item);
					// add the user to the list
					addUserToList(listRoomUsers,roomUsers,user);
					// add the user to the room
					m_room.addUser(user);
				}
				updateStatus();
			}
		}
		private void moveFromRoom()
		{
			if(listRoomUsers.SelectedIndices.Count==0)
				MessageBox.Show("Select user(s) on the right list, then click on '<' to remove them from this room.","Proximate");
			else
			{
				foreach(ListViewItem item in new ArrayList(listRoomUsers.SelectedItems))
				{
					// remove the user from the list
					User user = (User)roomUsers[item];
					// The local profile's own user is never removed; a message appears for it and
					// the other selected users are still moved.
					if(user.id==session.getProfile().id)
						MessageBox.Show("You can't remove yourself from a space. Use the 'Leave' command instead.");
					else
					{
						removeUserFromList(listRoomUsers,roomUsers,item);
						// add the user to the list
						addUserToList(listAllUsers,allUsers,user);
						// remove the user to the room
						m_room.removeUser(user);
					}
				}
				updateStatus();
			}
		}
		private void textRoomName_GotFocus(object sender, System.EventArgs e)
		{
			// The soft input panel is raised only while the room name box has focus.
			this.inputPanel1.Enabled=true;
		}
		private void textRoomName_LostFocus(object sender, System.EventArgs e)
		{
			this.inputPanel1.Enabled=false;
		}
		private void butToRoom_Click(object sender, System.EventArgs e)
		{
			moveToRoom();
		}
		private void butFromRoom_Click(object sender, System.EventArgs e)
		{
			moveFromRoom();
		}
		private void listAllUsers_ItemActivate(object sender, System.EventArgs e)
		{
			moveToRoom();
		}
		private void listRoomUsers_ItemActivate(object sender, System.EventArgs e)
		{
			moveFromRoom();
		}
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult closes the modal dialog and makes ShowDialog return OK.
			DialogResult = DialogResult.OK;
		}
	}
}
