namespace Proximate.Tools
{
	/// <summary>IByteStreamWriter</summary>
	public interface IByteStreamWriter
	{
		/// <summary>getBuffer</summary>
		byte[] getBuffer();

		/// <summary>getPos</summary>
		int getPos();

		/// <summary>getDataCopy</summary>
		byte[] getDataCopy();

		/// <summary>copyDataTo</summary>
		/// <param name="buffer">argument</param>
		void copyDataTo(byte[] buffer);

		/// <summary>pushArray</summary>
		/// <param name="data">argument</param>
		void pushArray(byte[] data);

		/// <summary>pushByte</summary>
		/// <param name="data">argument</param>
		void pushByte(byte data);

		/// <summary>pushBool</summary>
		/// <param name="data">argument</param>
		void pushBool(bool data);

		/// <summary>pushChar</summary>
		/// <param name="data">argument</param>
		void pushChar(char data);

		/// <summary>pushShort</summary>
		/// <param name="data">argument</param>
		void pushShort(short data);

		/// <summary>pushInt</summary>
		/// <param name="data">argument</param>
		void pushInt(int data);

		/// <summary>pushFloat</summary>
		/// <param name="data">argument</param>
		void pushFloat(float data);

		/// <summary>pushDouble</summary>
		/// <param name="data">argument</param>
		void pushDouble(double data);

		/// <summary>pushString</summary>
		/// <param name="data">argument</param>
		void pushString(string data);
	}
}
