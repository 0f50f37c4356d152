namespace Proximate.Framework
{
	/// <summary>
	/// IMainApp
	/// </summary>
	public interface IMainApp
	{
		/// <summary>
		/// updateUI
		/// </summary>
		void updateUI();

		/// <summary>
		/// editUserList
		/// </summary>
		/// <param name="space">ISpace instance</param>
		/// <returns>System.Windows.Forms.DialogResult</returns>
		System.Windows.Forms.DialogResult editUserList(Applications.ISpace space);

		/// <summary>
		/// editProfile
		/// </summary>
		/// <param name="profile">IUser instance</param>
		/// <returns>System.Windows.Forms.DialogResult</returns>
		System.Windows.Forms.DialogResult editProfile(Applications.IUser profile);

		/// <summary>
		/// Session property
		/// </summary>
		Applications.ISession Session
		{
			get;
		}

		/// <summary>
		/// Each entry is read through the enumerator's Key and Value. The interface offers no way
		/// to add or remove applications through it.
		/// </summary>
		System.Collections.IDictionaryEnumerator AppsEnumerator
		{
			get;
		}

		/// <summary>
		/// findAppFactoryById
		/// </summary>
		/// <param name="appId">appId</param>
		/// <returns>AppFactoryStub instance</returns>
		Applications.IAppFactoryStub findAppFactoryById(string appId);
	}
}
