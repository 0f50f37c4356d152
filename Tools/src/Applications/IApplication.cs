using System;

namespace Proximate.Applications
{
	/// <summary>
	/// IAppFactory
	/// </summary>
	public interface IAppFactory : IDisposable
	{
		/// <summary>
		/// Initializes the application
		/// </summary>
		void Initialize();

		/// <summary>
		/// Gets application information
		/// </summary>
		/// <returns>The application information</returns>
		AppInfo GetAppInfo();

		/// <summary>
		/// Create an application instance
		/// </summary>
		/// <param name="spaceObj">The parent space</param>
		/// <returns>The application instance</returns>
		IAppInstance CreateInstance(ISpace spaceObj);
	}

	/// <summary>
	/// IAppFactoryStub
	/// </summary>
	public interface IAppFactoryStub : IDisposable
	{
		/// <summary>
		/// Load an application
		/// </summary>
		/// <param name="filename">Assembly file name</param>
		/// <returns>True if loaded successfully</returns>
		bool LoadApplicationFrom(string filename);

		/// <summary>
		/// Create a new instance
		/// </summary>
		/// <param name="space">The space</param>
		/// <returns>The new instance</returns>
		IAppInstance CreateInstance(ISpace space);

		/// <summary>
		/// Initialization of the application
		/// </summary>
		void Initialize();

		/// <summary>
		/// Ask the application information
		/// </summary>
		/// <returns>The AppInfo structure</returns>
		AppInfo GetAppInfo();

		/// <summary>
		/// Get application icon
		/// </summary>
		/// <returns>The application icon</returns>
		System.Drawing.Image GetIcon();
	}

	/// <summary>
	/// IAppInstance
	/// </summary>
	public interface IAppInstance
	{
		/// <summary>
		/// Get parent space id
		/// </summary>
		/// <returns>The space id</returns>
		int getSpaceId();

		/// <summary>
		/// Incoming data message
		/// </summary>
		/// <param name="msg">A ByteReader instance</param>
		void incomingMessage(Tools.IByteStreamReader msg);

		/// <summary>
		/// Incoming info message
		/// </summary>
		/// <param name="info">The info object</param>
		void incomingInfo(Proximate.Messaging.IMessage info);

		/// <summary>
		/// Get application information
		/// </summary>
		/// <returns>The AppInfo structure</returns>
		AppInfo getAppInfo();

		/// <summary>
		/// Activate the application
		/// </summary>
		void activate();

		/// <summary>
		/// Deactivate the application
		/// </summary>
		void deactivate();
	}
}
