// Stand-in for the Windows CE device assembly Microsoft.WindowsCE.Forms: only the members
// proxiMate calls. A MessageWindow receives what coredll's SendMessage and PostMessage
// (coredll.c) send to its Hwnd, on the thread that created it, through a hidden Control.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// A window message
	/// </summary>
	public struct Message
	{
		/// <summary>The message number</summary>
		public int Msg;
		/// <summary>The message's lParam</summary>
		public IntPtr LParam;
	}

	/// <summary>
	/// A window that only receives messages
	/// </summary>
	public class MessageWindow
	{
		private delegate int MessageHandler(IntPtr hWnd, int msg, short wParam, IntPtr lParam, int post);

		[DllImport("coredll.dll")]
		private static extern void SetMessageHandler(MessageHandler messageHandler);

		private static readonly MessageHandler handler = new MessageHandler(Dispatch);
		private Control control;
		private IntPtr hwnd;

		static MessageWindow()
		{
			SetMessageHandler(handler);
		}

		/// <summary>
		/// Creates the window on the calling thread
		/// </summary>
		public MessageWindow()
		{
			control = new Control();
			control.Tag = this;
			hwnd = control.Handle;
		}

		/// <summary>The window handle</summary>
		public IntPtr Hwnd
		{
			get { return hwnd; }
		}

		/// <summary>
		/// Handles a message sent to the window
		/// </summary>
		/// <param name="m">The message</param>
		protected virtual void WndProc(ref Message m)
		{
		}

		/// <summary>
		/// Runs WndProc on the window's thread: waits for it when sent, returns at once when posted
		/// </summary>
		private static int Dispatch(IntPtr hWnd, int msg, short wParam, IntPtr lParam, int post)
		{
			Control control = Control.FromHandle(hWnd);
			MessageWindow window = (MessageWindow)control.Tag;
			Message m = new Message();
			m.Msg = msg;
			m.LParam = lParam;
			MethodInvoker call = delegate { window.WndProc(ref m); };
			if (post != 0)
				control.BeginInvoke(call);
			else
				control.Invoke(call);
			return 1;
		}
	}

	/// <summary>
	/// The soft input panel: there is none on the desktop
	/// </summary>
	public class InputPanel
	{
		/// <summary>Whether the panel is shown</summary>
		public bool Enabled { get; set; }
	}
}
