using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Proximate.Framework;
using Proximate.GUI;
using Proximate.Messaging;
using Proximate.Network;
using Proximate.Tools;

namespace Proximate.Tests
{
	/// <summary>
	/// Base of the tests: every broadcast goes to the loopback network only
	/// </summary>
	public abstract class Loopback
	{
		/// <summary>The profiles file beside the exe</summary>
		public static readonly string ConfigFile = Path.Combine(Path.GetDirectoryName(typeof(MainApp).Assembly.Location), "proximate.xml");

		protected Loopback()
		{
			// This must be set before any MainApp or network is created, so that their broadcasts
			// stay on the loopback network.
			Environment.SetEnvironmentVariable("PROXIMATE_BROADCAST", "127.255.255.255");
			// Every test starts with no saved profiles. File.Delete does not throw when the file
			// is absent.
			File.Delete(ConfigFile);
		}

		/// <summary>A picture file's bytes</summary>
		public static byte[] Picture()
		{
			MemoryStream stream = new MemoryStream();
			new Bitmap(8, 8).Save(stream, ImageFormat.Png);
			return stream.ToArray();
		}

		/// <summary>Pumps this thread's messages until the condition holds, ten seconds at most</summary>
		public static bool WaitFor(Func<bool> condition)
		{
			// Pumping with DoEvents lets UI-thread work such as timers and invokes run while the
			// test waits. The final check returns false on timeout instead of throwing.
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition() && DateTime.Now < end) {
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return condition();
		}

		/// <summary>Runs the action on the next modal dialog that opens on this thread, then closes it if the action did not</summary>
		public static void OnDialog(Action<Form> action)
		{
			// Forms already showing are recorded so the timer only takes a dialog that opens
			// afterwards.
			ArrayList shown = new ArrayList();
			foreach (Form f in Application.OpenForms)
				if (f.Visible) shown.Add(f);
			// A Windows Forms timer ticks through this thread's message loop, which ShowDialog
			// keeps pumping, so the action runs while the dialog is open.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				foreach (Form f in Application.OpenForms)
					if (f.Modal && f.Visible && !shown.Contains(f)) {
						// The timer is stopped before the action, so it handles one dialog only
						// and any dialog the action opens is left to a nested OnDialog.
						timer.Dispose();
						try {
							action(f);
						} catch (Exception e) {
							// The exception is printed rather than thrown so that it cannot escape
							// the dialog's message loop. The test's own asserts then report the
							// failure.
							Console.Error.WriteLine(e);
						}
						// A dialog the action left open is aborted, so ShowDialog returns and the
						// test does not hang.
						if (f.Visible && f.DialogResult == DialogResult.None)
							f.DialogResult = DialogResult.Abort;
						return;
					}
			};
			timer.Start();
		}

		/// <summary>The first control of that type under the parent that matches</summary>
		public static T Find<T>(Control parent, Func<T, bool> match) where T : Control
		{
			foreach (Control c in parent.Controls) {
				// The search is depth-first, and a matching control wins over its own children.
				T found = (c is T && match((T)c)) ? (T)c : Find<T>(c, match);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>Clicks the dialog's main menu item with that text</summary>
		public static void ClickMenu(Form form, string text)
		{
			// Only top-level items are searched, and every item with that text is clicked.
			foreach (MenuItem item in form.Menu.MenuItems)
				if (item.Text == text) item.PerformClick();
		}

		/// <summary>The value of an object's own non-public field</summary>
		public static object Field(object o, string name)
		{
			// A wrong name makes GetField return null, and the GetValue call then throws.
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>The text of a message box (mono draws it, no control holds it)</summary>
		public static string MessageText(Form box)
		{
			return (string)Field(box, "msgbox_text");
		}

		/// <summary>A MainApp whose session is logged in over the loopback broadcast</summary>
		public static MainApp LoggedIn(string name)
		{
			MainApp app = new MainApp();
			app.LoadApps();
			app.prepareConnection();
			Profile profile = new Profile(0, name);
			app.connect(profile);
			// The id stays 0 until a free one is taken. The wait ends once the session lists the
			// user itself.
			WaitFor(() => profile.id != 0 && app.Session.findUserById(profile.id) != null);
			return app;
		}
	}

	/// <summary>
	/// Another station on the loopback broadcast, through its own Transport
	/// </summary>
	public class Peer : IDisposable
	{
		/// <summary>
		/// The list is synchronized because the transport's event fills it while the test reads it.
		/// </summary>
		public readonly ArrayList Received = ArrayList.Synchronized(new ArrayList());
		private BroadcastNetwork network = new BroadcastNetwork(new NullConsole());
		private Transport transport;

		public Peer()
		{
			transport = new Transport(network, new NullConsole());
			transport.IncomingMessage += delegate(object sender, IncomingMessageEventArgs e) { Received.Add(e); };
			transport.connect();
		}

		public void Send(int fromId, int toId, MsgType type, byte[] data)
		{
			transport.sendMessage(new RawMessage(fromId, toId, type, data));
		}

		/// <summary>Sends raw bytes past the Transport</summary>
		public void SendRaw(byte[] packet)
		{
			network.sendMessage(packet);
		}

		/// <summary>Sends a user's state as Protocol.sendProfile lays it out, the avatar's length with none of its bytes</summary>
		public void SendUser(int id, string name, UserState state, int avatarLength = 0)
		{
			// The field order must match Protocol.sendProfile. Id and state are single bytes, so
			// an id above 255 wraps.
			ByteStreamWriter w = new ByteStreamWriter(255);
			w.pushByte((byte)id);
			w.pushByte((byte)state);
			w.pushByte(0);
			w.pushString(name);
			w.pushString("");
			w.pushString("");
			w.pushInt(avatarLength);
			Send(id, 0, MsgType.MSG_USER_STATE, w.getDataCopy());
		}

		/// <summary>Sends a space's state as Protocol.notifySpaceState lays it out</summary>
		public void SendSpace(int fromId, int spaceId, string name, string appId, params int[] members)
		{
			ByteStreamWriter w = new ByteStreamWriter(255);
			w.pushByte((byte)spaceId);
			w.pushString(name);
			w.pushString(appId);
			// The member count is one byte, followed by one byte per member id.
			w.pushByte((byte)members.Length);
			foreach (int id in members)
				w.pushByte((byte)id);
			Send(fromId, 0, MsgType.MSG_ROOM_STATE, w.getDataCopy());
		}

		/// <summary>Whether a message of that type has come in</summary>
		public bool Got(MsgType type)
		{
			// Enumerating a synchronized ArrayList is not itself synchronized, hence the lock on
			// SyncRoot.
			lock (Received.SyncRoot) {
				foreach (IncomingMessageEventArgs e in Received)
					if (e.Type == type) return true;
			}
			return false;
		}

		public void Dispose()
		{
			transport.disconnect();
		}
	}
}
