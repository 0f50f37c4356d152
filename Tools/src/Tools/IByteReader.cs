namespace Proximate.Tools
{
	/// <summary>IByteStreamReader</summary>
	public interface IByteStreamReader
	{
		/// <summary>nextByte</summary>
		byte nextByte();

		/// <summary>nextBool</summary>
		bool nextBool();

		/// <summary>nextChar</summary>
		char nextChar();

		/// <summary>nextShort</summary>
		short nextShort();

		/// <summary>nextInt</summary>
		int nextInt();

		/// <summary>nextFloat</summary>
		double nextFloat();

		/// <summary>nextDouble</summary>
		double nextDouble();

		/// <summary>nextString</summary>
		string nextString();
	}
}
