using Proximate.Messaging;

namespace Proximate.Applications
{
	/// <summary>
	/// IUser
	/// </summary>
	public interface IUser : ISlot
	{
		/// <summary>
		/// Get user State
		/// </summary>
		UserState State
		{
			// Every property here declares a setter. Implementers must therefore accept writes
			// from any holder of an IUser, not only reads.
			set;
			get;
		}

		/// <summary>
		/// Get user's email
		/// </summary>
		string Email
		{
			set;
			get;
		}

		/// <summary>
		/// Get user's contact info
		/// </summary>
		string Info
		{
			// Info, like Email, is a free string with no format imposed by this interface.
			set;
			get;
		}

		/// <summary>
		/// Get the bitmap avatar
		/// </summary>
		/// <returns>The avatar</returns>
		System.Drawing.Bitmap GetBitmapAvatar();

		/// <summary>
		/// Load avatar from disk
		/// </summary>
		/// <param name="fileName">file path</param>
		void LoadAvatar(string fileName);

		/// <summary>
		/// Set the bitmap avatar
		/// </summary>
		/// <param name="data">The avatar's data</param>
		void SetAvatar(byte[] data);

		/// <summary>
		/// Get the avatar
		/// </summary>
		/// <returns>The avatar's data</returns>
		byte[] GetAvatar();
	}
}
