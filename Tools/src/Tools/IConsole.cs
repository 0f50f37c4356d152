namespace Proximate.Tools
{
	/// <summary>
	/// MyConsole
	/// </summary>
	public interface MyConsole
	{
		/// <summary>
		/// WriteLine
		/// </summary>
		/// <param name="text">The text to be printed</param>
		void WriteLine(string text);
	}
}
