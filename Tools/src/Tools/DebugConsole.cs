using System.Diagnostics;

namespace Proximate.Tools
{
	/// <summary>
	/// DebugConsole
	/// </summary>
	public class DebugConsole : IConsole
	{
		/// <summary>
		/// WriteLine
		/// </summary>
		/// <param name="text">The text to be printed</param>
		public void WriteLine(string text)
		{
			// Debug.WriteLine is compiled away in builds without DEBUG, so those builds print
			// nothing.
			System.Diagnostics.Debug.WriteLine(text);
		}
	}
}
