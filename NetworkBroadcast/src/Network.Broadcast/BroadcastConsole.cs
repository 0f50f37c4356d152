using System;
using Proximate.Network;
using System.Text;

namespace Proximate.Tools
{
	/// <summary>
	/// A console that broadcasts all written messages to the broadcast network instead of writing them to console.
	/// This is used for distributed debugging.
	/// </summary>
	public class BroadcastConsole : IConsole
	{
		BroadcastSender sender;
		int id;

		public BroadcastConsole()
		{
			try 
			{
				sender = new BroadcastSender(new NullConsole());		
				// Console lines go to port 11001, one above the data port 11000, so debug output
				// stays apart from messages.
				sender.Connect(BroadcastNetwork.GroupAddress, 11001);

				Random r = new Random();
				// Next(255) gives 0 to 254; the id prefixes every line so output from several
				// consoles can be told apart.
				id = r.Next(255);

				sender.SendMessage(Encoding.ASCII.GetBytes("[" + id + "] === CONSOLE #" + id + "===\r\n"));
			}
			catch(Exception)
			{}
		}


		public void WriteLine(string text)
		{
			try 
			{
				sender.SendMessage(Encoding.ASCII.GetBytes("[" + id + "] " +text + "\r\n"));
			} catch(Exception)
			{}
		}


	}
}
