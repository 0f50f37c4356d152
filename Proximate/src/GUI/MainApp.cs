/*
 * Runs the application: the constructor sets up a console, a session and the profile list read
 * from proximate.xml beside the executable, and Main then loads plug-in assemblies and runs the
 * list window. The dialogs for login, profiles, room users and about are created on first use and
 * reused afterwards. Profiles live in memory and reach the XML file only through SaveConfig, which
 * Main calls after the list window's message loop ends, followed by disconnecting the session.
 * Loaded applications are kept in a table keyed by their id so they can be found by id.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Proximate.Framework;
using Proximate.Network;
using Proximate.Tools;
using Proximate.Applications;

namespace Proximate.GUI
{
	/// <summary>
	/// Gérer l'app : afficher la liste des sessions, login, etc.
	/// </summary>
	public class MainApp : IMainApp
	{
		// interface windows
		FormLogin fLogin;
		FormList fList;
		FormEditProfile fEditProfile;
		FormUsers fUsers;
		FormAbout fAbout;

		/// <summary>
		/// Maps an application id string to its IAppFactoryStub; filled by LoadApps.
		/// </summary>
		protected Hashtable apps;

		// session
		ISession session;
		public ISession Session{get{return this.session;}}
		
		// system tools
		IConsole console;
		public IConsole Console{get{return this.console;}}
		/// <summary>
		/// Profiles offered by the login dialog; filled by LoadConfig and addProfile, written out
		/// by SaveConfig.
		/// </summary>
		ArrayList profiles;

		// xml configuration
		System.Xml.XmlDocument config;
		string configFileName;

		public IDictionaryEnumerator AppsEnumerator{get{return this.apps.GetEnumerator();}}
		public IAppFactoryStub findAppFactoryById(string appId)
		{
			// Returns null for an unknown id, since a Hashtable lookup of a missing key yields
			// null.
			return (IAppFactoryStub)apps[appId];
		}
		public MainApp()
		{
			// init cosnole
			this.console = new BroadcastConsole();
			this.console.WriteLine("APP: Starting Proximate...");
			// init session
			this.session = new Session(this,this.console);

			// init Profiles
			this.profiles = new ArrayList();
			this.config = new System.Xml.XmlDocument();
			this.apps = new Hashtable();

			// loading proximate.xml
			this.console.WriteLine("APP: Opening proximate.xml...");
			// Any failure here, including a missing or malformed file, falls back to a minimal DOM
			// with an empty 'profiles' element, so LoadConfig still finds that node.
			try
			{
				string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				configFileName = Path.Combine(exePath,"proximate.xml");
				this.config.Load(configFileName);
			}
			catch(Exception)
			{
				// file missing
				this.console.WriteLine("APP: /!\\ Proximate.xml file missing!");

				// create a configuration DOM
				this.console.WriteLine("APP: Creating DOM");
				this.config.AppendChild(config.CreateElement("proximate"));
				this.config.DocumentElement.AppendChild(config.CreateElement("profiles"));
			}
			
			// load the configuration
			if(config!=null)
				LoadConfig();
		}
		public void prepareConnection()
		{
			session.PrepareConnection(new BroadcastNetwork(console));
		}
		public void connect(Profile p)
		{
			session.connect(p);
		}
		private void disconnect()
		{
			session.disconnect();
		}

		public void updateUI()
		{
			if(fList!=null)
			{
				// Invoke runs the list's refresh on the thread that owns the form, so this may be
				// called from other threads; nothing happens before the list window exists.
				fList.Invoke(new EventHandler(fList.refresh));
			}
		}

		public DialogResult editUserList(ISpace space)
		{
			console.WriteLine("GUI: editUserList");
			// One FormUsers is reused for every call; the casts require the concrete Session and
			// Space types.
			if(fUsers==null)
				fUsers=new FormUsers((Session)session);
			return fUsers.ShowDialog((Space)space);
		}

		public DialogResult editProfile(IUser profile)
		{
			return ShowEditProfile(profile);
		}

		public DialogResult viewProfile(IUser profile)
		{
			return ShowViewProfile(profile);
		}

		public Profile addProfile()
		{
			// The new profile has id 0 and placeholder text. It joins the list only when the edit
			// dialog returns OK, otherwise null is returned, and it is not written to disk until
			// SaveConfig.
			Profile newProfile = new Profile(0, "(my nickname)");
			newProfile.Email = "my.name@my.provider";
			newProfile.Info = "My birthday is...";
			// show the edit dialog
			DialogResult result = ShowEditProfile(newProfile);
			if(result==DialogResult.OK)
			{
				// Add the profile to the list
				profiles.Add(newProfile);
				return newProfile;
			}
			else
				return null;
		}
		public Profile ShowLogin()
		{
			if(fLogin==null) fLogin = new FormLogin(this);
			return fLogin.AskProfile(profiles);
		}
		public void ShowList()
		{
			if(fList==null)
			{
				fList = new FormList(this);
			}
			Application.Run(fList);	// never returns
		}
		public void ShowAbout()
		{
			if(fAbout==null)
				fAbout = new FormAbout();
			fAbout.ShowDialog();
		}
		protected DialogResult ShowAddProfile()
		{
			if(fEditProfile==null)
				fEditProfile = new FormEditProfile(this);
			return fEditProfile.ShowDialog();
		}
		/// <summary>
		/// Add, edit and view all share one FormEditProfile instance.
		/// </summary>
		protected DialogResult ShowEditProfile(IUser profile)
		{
			console.WriteLine("APP: ShowEditProfile");
			if(fEditProfile==null)
				fEditProfile = new FormEditProfile(this);
			return fEditProfile.EditProfile(profile);
		}
		protected DialogResult ShowViewProfile(IUser profile)
		{
			console.WriteLine("APP: ShowViewProfile");
			if(fEditProfile==null)
				fEditProfile = new FormEditProfile(this);
			return fEditProfile.ViewProfile(profile);
		}

		/// <summary>
		/// Builds a fresh 'profiles' element with one 'profile' child per in-memory profile, each
		/// filled by Profile.Save, then swaps it for the existing element and writes the whole
		/// document back to configFileName.
		/// </summary>
		public void SaveConfig()
		{
			console.WriteLine("APP: Saving profiles...");
			// create a new list
			System.Xml.XmlNode profileNode = config.CreateElement("profiles");
			// update the config
			foreach(Profile p in profiles)
			{
				System.Xml.XmlElement profile = config.CreateElement("profile");
				p.Save(profile,config);
				profileNode.AppendChild(profile);
			}
			// replace the previous list with this new one
			config.DocumentElement.ReplaceChild(profileNode,config.DocumentElement["profiles"]);
			// save
			config.Save(configFileName);
		}

		/// <summary>
		/// Expects the root to have a 'profiles' child; only element children become profiles, so
		/// text and comment nodes are skipped, and profiles are appended without clearing the list.
		/// </summary>
		public void LoadConfig()
		{
			console.WriteLine("APP: Loading profiles...");
			// list the profiles
			System.Xml.XmlNodeList profileNodes = config.DocumentElement["profiles"].ChildNodes;
			foreach(System.Xml.XmlNode n in profileNodes)
				if(n is System.Xml.XmlElement)
				{
					Profile profile = new Profile((System.Xml.XmlElement)n);
					profiles.Add(profile);
					console.WriteLine("APP: - Profile '"+profile.name+"'");
				}
		}

		/// <summary>
		/// Scans the executable's directory for files matching App.*.dll; if the directory cannot
		/// be listed, a message is shown and no apps are loaded. Each file that loads is
		/// initialized and stored under its app id, so a later file with the same id replaces an
		/// earlier one, and files that fail to load are skipped.
		/// </summary>
		public void LoadApps()
		{
			console.WriteLine("APP: Loading apps...");
			FileInfo[] assemblies = null;
			try
			{
				string currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				console.WriteLine("APP: Current dir: "+currentDir);
				DirectoryInfo dir = new DirectoryInfo(currentDir);
				assemblies = dir.GetFiles("App.*.dll");
			}
			catch(Exception)
			{
				MessageBox.Show("Unable to list files from current directory. Please copy Proximate to your main memory.","Proximate");
			}
			if(assemblies==null)
				return;
			foreach(FileInfo f in assemblies)
			{	// found an App.*.dll assembly
				console.WriteLine("APP: Checking "+f.Name+" ...");
				IAppFactoryStub afs = new AppFactoryStub();
				if(afs.LoadApplicationFrom(f.FullName))
				{	// file loaded ok
					afs.Initialize();
					AppInfo appInfo = afs.GetAppInfo();
					apps[appInfo.id]=afs;
					console.WriteLine("APP: Found '"+appInfo.id+"' app");
				}
			}
		}
		public static void Main()
		{
			MainApp app = new MainApp();
			app.LoadApps();

			// Application.Run inside ShowList blocks until the list window closes; only then are
			// profiles saved and the session disconnected.
			app.ShowList();	// never returns

			app.SaveConfig();

			app.disconnect();
			app.Console.WriteLine("APP: Proximate terminated");
		}
	}
}
