using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Proximate.Applications;
using Proximate.Messaging;
using Proximate.Tools;

namespace Proximate.Examples
{
	/// <summary>
	/// The example plug-in's factory, found by AppFactoryStub
	/// </summary>
	public class HelloFactory : IAppFactory
	{
		/// <summary>The application information</summary>
		public static readonly AppInfo Info = new AppInfo("proximate.hello", "Hello", "1.0",
			"Says who is here to everyone in the space", "proxiMate");

		public void Initialize() {}

		public void Dispose() {}

		public AppInfo GetAppInfo() { return Info; }

		public Image GetIcon() { return SystemIcons.Information.ToBitmap(); }

		public IAppInstance CreateInstance(ISpace space) { return new HelloInstance(space); }
	}

	/// <summary>
	/// One space's instance: keeps what the space's members said and how they moved
	/// </summary>
	public class HelloInstance : IAppInstance
	{
		private ISpace space;
		private ArrayList lines = new ArrayList();

		public HelloInstance(ISpace space) { this.space = space; }

		public int getSpaceId() { return space.id; }

		public AppInfo getAppInfo() { return HelloFactory.Info; }

		public void incomingMessage(IByteStreamReader msg) { lines.Add(msg.nextString()); }

		public void incomingInfo(IMessage info)
		{
			IRoomMembersMessage members = info as IRoomMembersMessage;
			if (members != null)
				lines.Add(members.User.name + ": " + members.Movement);
		}

		/// <summary>
		/// Says "I am here" to the space and shows what was kept
		/// </summary>
		public void activate()
		{
			ByteStreamWriter msg = new ByteStreamWriter(255);
			msg.pushString(space.getMyself().name + " is here");
			space.sendMessage(msg.getDataCopy());
			MessageBox.Show(String.Join("\n", (string[])lines.ToArray(typeof(string))), space.name);
		}

		public void deactivate() { lines.Clear(); }
	}
}
