namespace Proximate.Applications
{
	/// <summary>
	/// AppInfo
	/// </summary>
	public struct AppInfo {
		/// <summary>
		/// AppInfo constructor
		/// </summary>
		/// <param name="id">application ID</param>
		/// <param name="title">application title</param>
		/// <param name="version">application version</param>
		/// <param name="description">application description</param>
		/// <param name="author">application author</param>
		public AppInfo(string id, string title, string version, string description, string author) {
			// A struct constructor has to assign every field before it returns. No value is
			// checked, so null or empty strings are stored exactly as given.
			this.id = id;
			this.title = title;
			this.version = version;
			this.description = description;
			this.author = author;
		}

		/// <summary>The application ID</summary>
		public string id;
		/// <summary>The application title</summary>
		public string title;
		/// <summary>The application version</summary>
		public string version;
		/// <summary>The application description</summary>
		public string description;
		/// <summary>The application author</summary>
		public string author;
	}
}
