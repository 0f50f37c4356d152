namespace Proximate.Tools
{
	/// <summary>Equivalent to /dev/null</summary>
	public class NullConsole : IConsole
	{
		/// <summary>WriteLine</summary>
		public void WriteLine(string text)
		{
		}
	}
}
