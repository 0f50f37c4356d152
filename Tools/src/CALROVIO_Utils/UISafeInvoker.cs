using System;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;

namespace CALROVIO.Utils
{
	/// <summary>
	/// UISafeInvoker
	/// </summary>
	public class UISafeInvoker : MessageWindow
	{
		#region Win32

		// Windows message value - WM_USER = 0x400 (1024 decimal)
		private const int WM_USER = 1024;

		// see http://msdn.microsoft.com/library/default.asp?
		//   url=/library/en-us/winui/winui/windowsuserinterface/
		//   windowing/windowreference/windowmessages/
		//   windowmessageportalfourth/wm_user.asp
		public const int WM_INVOKEMETHOD = WM_USER + 1;

		/// <summary>
		/// SendMessage blocks until the window procedure has processed the message, so Invoke
		/// returns only after the handler has run on the window's thread.
		/// </summary>
		[DllImport("coredll.dll")]
		private static extern 
			int 
			SendMessage(
			IntPtr hWnd, 
			int 
			msg 
			,short wParam, IntPtr lParam);

		/// <summary>
		/// PostMessage only queues the message and returns at once, which is what lets BeginInvoke
		/// return before the handler runs.
		/// </summary>
		[DllImport("coredll.dll")]
		private static extern 
			int 
			PostMessage(
			IntPtr hWnd, 
			int 
			msg 
			,short wParam, IntPtr lParam);

		#endregion

		// override the MessageWindow.WndProc to process any, otherwise 
		//  unexpected, messages that are received by this window. Normally,
		//  a caller should call the MessageWindow.WndProc (base class) method
		//  after it has handled it's own messages.
		protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
		{
			// The base procedure sees every message first, including the invoke message; the
			// custom handling below runs after it.
			base.WndProc (ref m);    
			// process an invoke message by obtaining the persisted [InvokerData]
			//  message, invoking the [EventHandler] with the specified 
			//  sender and event args objects.  If the method was invoked by a 
			//  call to BeginInvoke, it will mark the caller [InvokerAsyncResult] 
			//  as completed.
			if (m.Msg == WM_INVOKEMETHOD)
			{
				// This frees the GC handle, so each handle carried in lParam must be unpacked
				// exactly once.
				InvokerData invokerData = InvokerData.CreateFromHandle(m.LParam);
				invokerData.eventHandler(invokerData.sender, invokerData.eventArgs);
				// Only BeginInvoke attaches a result, because Invoke already waits through
				// SendMessage. Completion is signalled only if the handler returns normally.
				if (invokerData.asyncResult != null) 
					invokerData.asyncResult.SetCompleted();
			}
		}

		/// <summary>
		/// Invoke an EventHandler on the UI (MessageWindow) thread
		/// </summary>
		/// <param name="eventHandler">the EventHandler to invoke</param>
		public void Invoke(EventHandler eventHandler)
		{
			// Handlers get a null sender and EventArgs.Empty from this overload, never null event
			// args.
			this.Invoke(eventHandler, null, EventArgs.Empty);
		}

		/// <summary>
		/// Invoke an EventHandler on the UI (MessageWindow) thread, specifying
		/// the sender and event args.
		/// </summary>
		/// <param name="eventHandler">the EventHandler to invoke</param>
		/// <param name="sender">the "sender" object to pass</param>
		/// <param name="eventArgs">the EventArgs to pass</param>
		public void Invoke(EventHandler eventHandler, object sender, EventArgs eventArgs)
		{
			// create the persisted invoke message
			IntPtr hData = InvokerData.CreateAsHandle(eventHandler, sender, eventArgs, null);

			// send a custom "invoke" with the message as a param 
			SendMessage(this.Hwnd, WM_INVOKEMETHOD, 0, hData);
		}

		/// <summary>
		/// Asynchronously invoke an EventHandler on the UI (MessageWindow) thread
		/// </summary>
		/// <param name="eventHandler">the EventHandler to invoke</param>
		/// <returns>a empty AsyncResult object that is marked completed when the method returns</returns>
		public IAsyncResult BeginInvoke(EventHandler eventHandler)
		{
			// Uses the same defaults as Invoke: a null sender and EventArgs.Empty.
			return this.BeginInvoke(eventHandler, null, EventArgs.Empty);
		}
	
		/// <summary>
		/// Asynchronously invoke an EventHandler on the UI (MessageWindow) thread, 
		/// specifying the sender and event args.
		/// </summary>
		/// <param name="eventHandler">the EventHandler to invoke</param>
		/// <param name="sender">the "sender" object to pass</param>
		/// <param name="eventArgs">the EventArgs to pass</param>
		/// <returns>a empty AsyncResult object that is marked completed when the method returns</returns>
		public IAsyncResult BeginInvoke(EventHandler eventHandler, object sender, EventArgs eventArgs)
		{
			// create the IAsyncResult object that is marked completed
			//  once the handler has run on the UI thread
			InvokerAsyncResult asyncResult = new InvokerAsyncResult(null);
			// create the persisted invoke message specifying the above AsyncResult 
			//  object reference as a member of the persisted invoke message
			IntPtr hData = InvokerData.CreateAsHandle(eventHandler, sender, eventArgs, asyncResult);
			// post a custom "invoke" with the message as a param 
			PostMessage(this.Hwnd, WM_INVOKEMETHOD, 0, hData);
			// return the IAsyncResult object (managed) reference
			return asyncResult;
		}
	}

	#region InvokerData

	/// <summary>
	/// Invocation data passed to the message window through a GC handle
	/// </summary>
	internal class InvokerData
	{
		/// <summary>the "sender" object</summary>
		internal object sender;
		/// <summary>the "EventArgs" object</summary>
		internal EventArgs eventArgs;
		/// <summary>the EventHandler to invoke</summary>
		internal EventHandler eventHandler;
		/// <summary>an optional AsyncResult object reference handler/param</summary>
		internal InvokerAsyncResult asyncResult;

		/// <summary>
		/// Create the InvokerMessage object instance from the specified parameters
		/// </summary>
		/// <param name="eventHandler">the EventHandler to invoke</param>
		/// <param name="sender">the "sender" object to pass</param>
		/// <param name="eventArgs">the EventArgs to pass</param>
		/// <param name="asyncResult">optional AsyncResult object to mark done when the method returns</param>
		/// <returns>a new InvokerMessage which can be persisted into a pointer</returns>
		internal static InvokerData Create(EventHandler eventHandler, object sender, EventArgs eventArgs, InvokerAsyncResult asyncResult)
		{
			InvokerData invokerData = new InvokerData();
			invokerData.eventHandler = eventHandler;
			invokerData.sender = sender;
			invokerData.eventArgs = eventArgs;
			invokerData.asyncResult = asyncResult;
			return (invokerData);
		}
		
		/// <summary>
		/// Create the InvokerMessage object instance from the specified parameters
		/// </summary>
		/// <param name="eventHandler">the EventHandler to invoke</param>
		/// <param name="sender">the "sender" object to pass</param>
		/// <param name="eventArgs">the EventArgs to pass</param>
		/// <param name="asyncResult">optional AsyncResult object to mark done when the method returns</param>
		/// <returns>a new InvokerMessage which can be persisted into a pointer</returns>
		internal static IntPtr CreateAsHandle(EventHandler eventHandler, object sender, EventArgs eventArgs, InvokerAsyncResult asyncResult)
		{
			// The GC handle keeps this object alive while only the native message queue refers to
			// it. It stays allocated until CreateFromHandle releases it.
			InvokerData invokerData = InvokerData.Create(eventHandler, sender, eventArgs, asyncResult);
			// The handle converts to a pointer-sized value, so it fits in lParam; wParam is passed
			// as 0.
			return (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(invokerData);
		}

		/// <summary>
		/// Create the InvokerMessage object instance from the specified pointer
		/// </summary>
		/// <param name="hData">the pointer persisting the InvokerMessage object</param>
		/// <returns>the InvokerMessage object instance from the specified pointer</returns>
		internal static InvokerData CreateFromHandle(IntPtr hData)
		{
			// Defaults to releasing the handle, matching the single read done in WndProc.
			return CreateFromHandle(hData, true);
		}

		/// <summary>
		/// Create the InvokerMessage object instance from the specified pointer
		/// </summary>
		/// <param name="hData">the pointer persisting the InvokerMessage object</param>
		/// <param name="releaseHandle">release handle</param>
		/// <returns>the InvokerMessage object instance from the specified pointer</returns>
		internal static InvokerData CreateFromHandle(IntPtr hData, bool releaseHandle)
		{
			// hData must come from CreateAsHandle and must not have been freed yet.
			System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle) hData;
			// The target is read before Free, since the handle is no longer valid afterwards.
			InvokerData invokerData = (InvokerData) gch.Target;
			// With releaseHandle false the handle stays allocated, and the caller becomes
			// responsible for freeing it.
			if (releaseHandle) gch.Free();
			return (invokerData);
		}		
	}

	#endregion

	#region InvokerAsyncResult

	/// <summary>
	/// InvokerAsyncResult
	/// </summary>
	internal class InvokerAsyncResult : IAsyncResult
	{
		/// <summary>_asyncState</summary>
		protected object _asyncState = null;
		/// <summary>_waitEvent</summary>
		protected System.Threading.ManualResetEvent _waitEvent = null;
		/// <summary>_completedSynchronously</summary>
		protected bool _completedSynchronously = false;
		/// <summary>_isCompleted</summary>
		protected bool _isCompleted = false;

		/// <summary>
		/// InvokerAsyncResult
		/// </summary>
		/// <param name="asyncState">the state object</param>
		internal InvokerAsyncResult(object asyncState)
		{
			_asyncState = asyncState;
			// The event starts unsignalled, so a wait on AsyncWaitHandle blocks until SetCompleted
			// runs.
			_waitEvent = new System.Threading.ManualResetEvent(false);
		}

		/// <summary>
		/// SetCompleted
		/// </summary>
		internal void SetCompleted()
		{
			// The flag is set before the event, so a thread released by the wait already finds
			// IsCompleted true.
			_isCompleted = true;
			_waitEvent.Set();
		}
 
		#region IAsyncResult implementation

		///<summary>AsyncState</summary>
		public object AsyncState
		{
			// This is null for results created by BeginInvoke, which passes no state.
			get { return _asyncState; }
		}
 
		///<summary>AsyncWaitHandle</summary>
		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get { return _waitEvent; }
		}
	    
		///<summary>CompletedSynchronously</summary>
		public bool CompletedSynchronously
		{
			// This is always false here: completion happens through the window's message loop,
			// never inside BeginInvoke.
			get { return _completedSynchronously; }
		}

		///<summary>IsCompleted</summary>
		public bool IsCompleted
		{
			get { return _isCompleted; }
		}

		#endregion IAsyncResult implementation
	}

	#endregion
}
