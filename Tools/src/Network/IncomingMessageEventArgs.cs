/*
 * Declares the delegate and argument type raised for received network messages. The arguments wrap
 * one RawMessage, and every property reads or writes that wrapped message directly. Transport
 * builds an instance with the empty constructor and then fills in the ids, type and data one by
 * one.
 */
using System;
using Proximate.Framework;
using Proximate.Messaging;

namespace Proximate.Network
{
	/// <summary>Network access delegate</summary>
	public delegate void IncomingMessageEventHandler (object sender, IncomingMessageEventArgs e);

	/// <summary>Network access incoming message event arguments</summary>
	public class IncomingMessageEventArgs : System.EventArgs
	{
		/// <summary>
		/// Readonly fixes only which message is wrapped; the property setters still change its
		/// fields.
		/// </summary>
		private readonly RawMessage msg = null;

#region public Constructors

		/// <summary>IncomingMessageEventArgs</summary>
		public IncomingMessageEventArgs()
		{
			// Starts with both ids 0, the raw message type and null data, for callers to
			// overwrite.
			msg = new RawMessage(0, 0, MsgType.MSG_RAW_MESSAGE, null);
		}

		/// <summary>IncomingMessageEventArgs</summary>
		/// <param name="msg">Message data</param>
		public IncomingMessageEventArgs(byte[] msg)
		{
			this.msg = new RawMessage(0, 0, MsgType.MSG_RAW_MESSAGE, msg);
		}

		/// <summary>IncomingMessageEventArgs</summary>
		/// <param name="msg">Message data</param>
		public IncomingMessageEventArgs(RawMessage msg)
		{
			// The caller's message is wrapped, not copied, so later setter calls also change the
			// caller's object.
			this.msg = msg;
		}

#endregion

#region public properties

		/// <summary>Data property</summary>
		public byte[] Data
		{
			get { return msg.Data; }
			set { msg.Data = value; }
		}
		/// <summary>Sender's Id (origin)</summary>
		public int FromId
		{
			get { return msg.FromId; }
			set { msg.FromId = value; }
		}
		/// <summary>Receiver's Id (destination)</summary>
		public int ToId
		{
			get { return msg.ToId; }
			set { msg.ToId = value; }
		}
		/// <summary>MsgType property</summary>
		public MsgType Type
		{
			get { return msg.Type; }
			set { msg.Type = value; }
		}

#endregion

	}
}
