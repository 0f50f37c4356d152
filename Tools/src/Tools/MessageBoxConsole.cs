using System;

namespace Proximate.Tools
{
	/// <summary>
	/// MessageBoxConsole
	/// </summary>
	public class MessageBoxConsole : IConsole
	{
		/// <summary>
		/// WriteLine
		/// </summary>
		/// <param name="text">The text to be printed</param>
		public void WriteLine(string text)
		{
			// The modal box blocks the calling thread until it is dismissed.
			System.Windows.Forms.MessageBox.Show("Console: "+text);
		}
	}
}
