using System;
using System.Collections;

using CALROVIO.Utils;

namespace Proximate.Applications
{
	/// <summary>
	/// ISession
	/// </summary>
	public interface ISession : IRoom, ISlot, IDisposable
	{
		/// <summary>
		/// findSlotById
		/// </summary>
		/// <param name="slotId">slotId</param>
		/// <returns>Slot instance</returns>
		ISlot findSlotById(int slotId);

		/// <summary>
		/// findUserById
		/// </summary>
		/// <param name="userId">userId</param>
		/// <returns>User instance</returns>
		IUser findUserById(int userId);

		/// <summary>
		/// findRoomById
		/// </summary>
		/// <param name="roomId">roomId</param>
		/// <returns>Room instance</returns>
		IRoom findRoomById(int roomId);

		/// <summary>
		/// findSpaceById
		/// </summary>
		/// <param name="spaceId">spaceId</param>
		/// <returns>Space instance</returns>
		ISpace findSpaceById(int spaceId);

		/// <summary>
		/// findAppFactoryById
		/// </summary>
		/// <param name="appId">appId</param>
		/// <returns>AppFactoryStub instance</returns>
		IAppFactoryStub findAppFactoryById(string appId);

		/// <summary>
		/// Console shared with the app. FormUsers writes its GUI trace lines through it.
		/// </summary>
		Tools.IConsole getConsole();

		/// <summary>
		/// Get user profile
		/// </summary>
		/// <returns>IUser instance</returns>
		IUser getProfile();

		/// <summary>
		/// Edit user profile
		/// </summary>
		void editProfile();

		/// <summary>
		/// Get number of spaces
		/// </summary>
		/// <returns>Number of spaces</returns>
		int countSpaces();

		/// <summary>
		/// Create a space
		/// </summary>
		/// <param name="name">space name</param>
		/// <param name="appId">application id</param>
		void createSpace(string name, string appId);

		/// <summary>
		/// Broadcast profile
		/// </summary>
		void broadcastProfile();

		/// <summary>
		/// Entries are DictionaryEntry pairs.
		/// </summary>
		IDictionaryEnumerator getSpacesEnumerator();

		IDictionaryEnumerator getAppsEnumerator();

		/// <summary>
		/// MainApp passes a BroadcastNetwork built on the app console.
		/// </summary>
		void PrepareConnection(Network.INetworkAccess network);

		/// <summary>
		/// MainApp forwards the profile chosen at login to this method.
		/// </summary>
		void connect(Framework.Profile p);

		void disconnect();
	}
}
