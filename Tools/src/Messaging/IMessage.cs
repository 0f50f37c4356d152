using System;
using Proximate.Applications;

namespace Proximate.Messaging
{
	/// <summary>MsgType enumeration</summary>
	public enum MsgType
	{
		/// <summary>
		/// Sent as a single byte. Peers must agree on the order, so new members go at the end.
		/// </summary>
		MSG_RAW_MESSAGE = 0,

		MSG_SYS_MESSAGE,
		MSG_USER_STATE,
		MSG_USER_INFO,
		MSG_USER_AVATAR,
		MSG_ROOM_STATE,
		MSG_ROOM_MESSAGE,
		MSG_ROOM_ADD_USER,
		MSG_ROOM_DEL_USER,
		MSG_REQ_USERS_LIST,
		MSG_REQ_USER_PROFILE
	}

	/// <summary>
	/// Message, serializable class
	/// </summary>
	public interface IMessage
	{
		/// <summary>
		/// Type property, returns the message type
		/// </summary>
		MsgType Type
		{
			get;
		}
	}

	/// <summary>
	/// Message, serializable class
	/// </summary>
	public interface IUserMessage : IMessage
	{
		/// <summary>
		/// User property
		/// </summary>
		Applications.ISlot User
		{
			get;
		}
	}

	/// <summary>
	/// Message about a room member's movement
	/// </summary>
	public interface IRoomMembersMessage : IUserMessage
	{
		/// <summary>
		/// Movement property
		/// </summary>
		UserMovement Movement
		{
			get;
		}
	}

	/// <summary>
	/// UserState enumeration
	/// </summary>
	public enum UserState
	{
		/// <summary>Free for chat</summary>
		STATE_FREE,
		/// <summary>Online</summary>
		STATE_ONLINE,
		/// <summary>Busy</summary>
		STATE_BUSY,
		/// <summary>Unavailable</summary>
		STATE_UNAVAILABLE,
		/// <summary>Disconnected</summary>
		STATE_DISCONNECTED
	}

	/// <summary>UserStateLabels</summary>
	public class UserStateLabels
	{
		/// <summary>UserStateLabels</summary>
		public static readonly string[] labels = {
			"Free for chat",
			"Online",
			"Busy",
			"Unavailable",
			"Disconnected"
		};

		/// <summary>ToLabel</summary>
		public static string ToLabel(UserState state)
		{
			// Indexed by enum value, so the labels must follow UserState's order. A value outside
			// 0 to 4 throws IndexOutOfRangeException.
			return labels[(int)state];
		}

		/// <summary>ToState</summary>
		public static UserState ToState(string label)
		{
			// Needs an exact, case-sensitive label match. Anything else throws.
			for (int i=0; i<labels.Length; i++)
				if (label.Equals(labels[i]))
					return (UserState)i;
			throw new System.Exception("unrecognized userstate");
		}
	}

	/// <summary>RoomUpdate enumeration</summary>
	public enum RoomUpdate
	{
		/// <summary>Room created</summary>
		ROOM_CREATED,
		/// <summary>Room renamed</summary>
		ROOM_RENAMED,
		/// <summary>Room deleted</summary>
		ROOM_DELETED
	}

	/// <summary>UserMovement enumeration</summary>
	public enum UserMovement
	{
		/// <summary>User invited</summary>
		USER_INVITED,
		/// <summary>User added</summary>
		USER_ADDED,
		/// <summary>User quits</summary>
		USER_QUIT,
		/// <summary>User kicked</summary>
		USER_KICKED,
		/// <summary>User banned</summary>
		USER_BANNED
	}
}
