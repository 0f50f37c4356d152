namespace Proximate.Tools
{
	/// <summary>
	/// IConsole
	/// </summary>
	public interface IConsole
	{
		/// <summary>
		/// WriteLine
		/// </summary>
		/// <param name="text">The text to be printed</param>
		void WriteLine(string text);
	}
}
