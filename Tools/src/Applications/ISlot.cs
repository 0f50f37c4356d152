namespace Proximate.Applications
{
	/// <summary>
	/// This component just represents a complex object referenced by an absolute numeric identifier.
	/// </summary>
	public interface ISlot
	{
		/// <summary>
		/// Slot ID
		/// </summary>
		int id
		{
		    // Both accessors are required, so a slot's id can be reassigned.
		    set;
		    get;
		}

		/// <summary>
		/// Slot name
		/// </summary>
		string name
		{
		    set;
		    get;
		}
	}
}
