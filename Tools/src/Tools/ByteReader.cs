/*
 * Reads typed values one after another from a byte array using a single cursor. Each next method
 * reads at the cursor and then moves it past what it read, so the reads must come in the same
 * order as the writes.
 */
using System;
using System.Text;

namespace Proximate.Tools {
	/// <summary>ByteStreamReader</summary>
	public class ByteStreamReader : IByteStreamReader
	{
		///<summary>ByteStreamReader</summary>
		public ByteStreamReader(byte[] buffer)
		{
			this.buf = buffer;
			this.pos = 0;
		}

		/// <summary>
		/// Returns the old position and then advances it. For example, with pos 3 and incr 4, pos
		/// becomes 7 and the read starts at 3.
		/// </summary>
		private int posPostIncr(int incr)
		{
			pos += incr;
			return pos - incr;
		}

		/// <summary>Bytes left</summary>
		public int RemainingLength
		{
			get { return buf.Length - pos; }
		}

		/// <summary>Current position</summary>
		public int Pos
		{
			get { return pos; }
		}

		/// <summary>Total length</summary>
		public int Length
		{
			get { return buf.Length; }
		}

		/// <summary>nextBytes</summary>
		public byte[] nextBytes()
		{
			return nextBytes(this.RemainingLength);
		}

		/// <summary>nextBytes</summary>
		public byte[] nextBytes(int n)
		{
			int len = this.RemainingLength;
			// Caps the request at the bytes that remain: with 10 bytes, pos 8 and n 5, it returns
			// 2 bytes. At the end it returns an empty array, which Transport's segment loop uses
			// as its stop signal.
			if (n < len) {
				len = n;
			}
			byte[] val = new byte[len];
			for(int i=0; i<len; i++) {
				val[i] = buf[pos+i];
			}
			pos += len;
			return val;
		}

		/// <summary>nextByte</summary>
		public byte nextByte()
		{
			return buf[posPostIncr(1)];
		}

		/// <summary>nextBool</summary>
		public bool nextBool()
		{
			return BitConverter.ToBoolean(buf, posPostIncr(1));
		}

		/// <summary>nextChar</summary>
		public char nextChar()
		{
			return BitConverter.ToChar(buf, posPostIncr(2));
		}

		/// <summary>nextShort</summary>
		public short nextShort()
		{
			return BitConverter.ToInt16(buf, posPostIncr(2));
		}

		/// <summary>nextInt</summary>
		public int nextInt()
		{
			// BitConverter uses the machine's byte order, the same as ByteStreamWriter's GetBytes.
			return BitConverter.ToInt32(buf, posPostIncr(4));
		}

		/// <summary>nextFloat</summary>
		public double nextFloat()
		{
			// Reads a 4-byte single and widens it to double.
			return BitConverter.ToSingle(buf, posPostIncr(4));
		}

		/// <summary>nextDouble</summary>
		public double nextDouble()
		{
			return BitConverter.ToDouble(buf, posPostIncr(8));
		}

		/// <summary>nextString</summary>
		public string nextString()
		{
			// Reads the one-byte length prefix that pushString writes, so a string holds at most
			// 255 UTF-8 bytes.
			int len = (int)nextByte();
			return System.Text.Encoding.UTF8.GetString(buf, posPostIncr(len), len);
		}

		private byte[] buf;
		private int pos;
	}
}
