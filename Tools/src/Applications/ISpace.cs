namespace Proximate.Applications
{
	/// <summary>
	/// ISpace
	/// </summary>
	public interface ISpace : IRoom, ISlot
	{
		/// <summary>
		/// Get myself
		/// </summary>
		/// <returns>The IUser object</returns>
		IUser getMyself();

		/// <summary>
		/// Send a message on behalf of the space
		/// </summary>
		/// <param name="msg">The message data</param>
		void sendMessage(byte[] msg);

		/// <summary>Show the space user list dialog</summary>
		void manageUserList();

		/// <summary>Show the profile editor</summary>
		void editProfile();

		/// <summary>Leave the space</summary>
		void leave();

		/// <summary>
		/// Get a reference to the session object
		/// </summary>
		/// <returns>The session</returns>
		ISession getSession();
	}
}
