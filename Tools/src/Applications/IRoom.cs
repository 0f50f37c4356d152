using System.Collections;
using Proximate.Messaging;

namespace Proximate.Applications
{
	/// <summary>
	/// Room component
	/// </summary>
	public interface IRoom : ISlot
	{
		/// <summary>
		/// GetEnumerator
		/// </summary>
		/// <returns>An ItemEnumerator instance</returns>
		System.Collections.IDictionaryEnumerator GetEnumerator();
	}
}
