using System.Diagnostics;

namespace Proximate.Tools
{
	/// <summary>
	/// FailConsole
	/// </summary>
	public class FailConsole : IConsole
	{
		/// <summary>
		/// WriteLine
		/// </summary>
		/// <param name="text">The text to be printed</param>
		public void WriteLine(string text)
		{
			// Each line raises Debug.Fail, so in DEBUG builds any output counts as an assertion
			// failure.
			System.Diagnostics.Debug.Fail(text);
		}
	}
}
