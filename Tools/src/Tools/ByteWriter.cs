using System;
using System.Text;

namespace Proximate.Tools {
	/// <summary>ByteStreamWriter</summary>
	public class ByteStreamWriter : IByteStreamWriter
	{
		/// <summary>ByteStreamWriter</summary>
		public ByteStreamWriter(int capacity)
		{
			// The buffer never grows. Pushing past capacity throws IndexOutOfRangeException.
			this.buf = new byte[capacity];
			this.capacity = capacity;
			this.pos = 0;
		}

		private int posPostIncr(int incr)
		{
			pos += incr;
			return pos - incr;
		}

		/// <summary>Get internal buffer</summary>
		/// <remarks>Use only to get capacity, since the buffer is
		/// larger than actual data pushed.</remarks>
		public byte[] getBuffer()
		{
			return buf;
		}

		/// <summary>getPos</summary>
		public int getPos()
		{
			return pos;
		}

		/// <summary>getDataCopy</summary>
		public byte[] getDataCopy()
		{
			// Only the pos bytes pushed so far are copied, not the whole capacity.
			byte[] dataCopy = new byte[pos];
			copyDataTo(dataCopy);
			return dataCopy;
		}

		/// <summary>copyDataTo</summary>
		/// <param name="buffer">Destination buffer</param>
		public void copyDataTo(byte[] buffer)
		{
			// buffer must hold at least getPos() bytes.
			for(int i=0; i<pos; i++) {
				buffer[i] = buf[i];
			}
		}

		/// <summary>pushArray</summary>
		/// <param name="data">The data to be pushed</param>
		public void pushArray(byte[] data)
		{
			System.Collections.IEnumerator e = data.GetEnumerator();
			while(e.MoveNext()) {
				buf[posPostIncr(1)] = (byte)e.Current;
			}
		}

		/// <summary>pushByte</summary>
		/// <param name="data">A byte</param>
		public void pushByte(byte data)
		{
			buf[posPostIncr(1)] = data;
		}

		/// <summary>pushBool</summary>
		/// <param name="data">A boolean</param>
		public void pushBool(bool data)
		{
			// GetBytes gives 1 byte for bool, 2 for char and short, 4 for int and float, and 8 for
			// double. These are the widths ByteStreamReader advances by.
			this.pushArray(BitConverter.GetBytes(data));
		}

		/// <summary>pushChar</summary>
		/// <param name="data">A character</param>
		public void pushChar(char data)
		{
			this.pushArray(BitConverter.GetBytes(data));
		}

		/// <summary>pushShort</summary>
		/// <param name="data">A short</param>
		public void pushShort(short data)
		{
			this.pushArray(BitConverter.GetBytes(data));
		}

		/// <summary>pushInt</summary>
		/// <param name="data">An integer</param>
		public void pushInt(int data)
		{
			this.pushArray(BitConverter.GetBytes(data));
		}

		/// <summary>pushFloat</summary>
		/// <param name="data">A float</param>
		public void pushFloat(float data)
		{
			this.pushArray(BitConverter.GetBytes(data));
		}

		/// <summary>pushDouble</summary>
		/// <param name="data">A double</param>
		public void pushDouble(double data)
		{
			this.pushArray(BitConverter.GetBytes(data));
		}

		/// <summary>pushString</summary>
		/// <param name="data">A string</param>
		public void pushString(string data)
		{
			// The prefix counts encoded bytes. "Née" is 4 bytes, so it goes out as 4 followed by
			// those 4 bytes, which is the layout nextString reads.
			byte[] str = System.Text.Encoding.UTF8.GetBytes(data);
			if (str.Length > 255)
				Array.Resize(ref str, 255); // the length prefix is one byte
			this.pushByte((byte)str.Length);
			this.pushArray(str);
		}


		private byte[] buf;
		private int pos;
		private int capacity;
	}
}
