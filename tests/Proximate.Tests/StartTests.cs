/*
 * Checks start-up: a new MainApp has a session with no profile, callbacks begun on another thread
 * run on the test's thread, the about dialog closes with OK, and Main returns after Exit at login,
 * leaving the config file.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CALROVIO.Utils;
using Proximate.Framework;
using Proximate.GUI;
using Xunit;

namespace Proximate.Tests
{
	public class StartTests : Loopback
	{
		[Fact]
		public void MainAppComesUpAndRunsNetworkEventsOnTheUIThread()
		{
			MainApp app = new MainApp();
			Assert.NotNull(app.Session);
			Assert.Null(app.Session.getProfile());

			UISafeInvoker invoker = new UISafeInvoker();
			int ranOn = 0;
			IAsyncResult result = null;
			// BeginInvoke is called off the test thread, and the callback records the id of
			// whichever thread runs it.
			Thread worker = new Thread(() => result = invoker.BeginInvoke((s, e) => ranOn = Thread.CurrentThread.ManagedThreadId));
			worker.Start();
			worker.Join();

			// Join has returned, so result is already set, but the asynchronous callback may still
			// be pending.
			Assert.True(WaitFor(() => result.IsCompleted));
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, ranOn);
		}

		[Fact]
		public void AboutClosesFromItsMenu()
		{
			DialogResult closedWith = DialogResult.None;
			OnDialog(about => { ClickMenu(about, "OK"); closedWith = about.DialogResult; });
			new MainApp().ShowAbout();
			Assert.Equal(DialogResult.OK, closedWith);
		}

		[Fact]
		public void ExitAtTheLoginEndsMainAndSavesTheProfiles()
		{
			MainApp app = null;
			// The handler keeps the login dialog's mainApp so the finally block can reach its
			// session.
			OnDialog(login => { app = (MainApp)Field(login, "mainApp"); ClickMenu(login, "Exit"); });
			try {
				MainApp.Main();
				Assert.True(File.Exists(ConfigFile));
			} finally {
				// no one logged in, so Main leaves the listener open for the end of the process to close
				((Transport)Field(Field(app.Session, "proto"), "transport")).disconnect();
			}
		}
	}
}
