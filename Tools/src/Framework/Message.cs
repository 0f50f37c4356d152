/*
 * Messages passed between the protocol and the applications attached to spaces. Message carries
 * sender id, recipient id and type; subclasses add a raw payload, a level and text, or a user, and
 * the two UserMessage subclasses add a room update or a membership movement. UserMessage resolves
 * its user through Slot.findById when constructed, so Slot's session must already be set.
 */
using Proximate.Messaging;

namespace Proximate.Framework {

  public abstract class Message : IMessage {
    protected int fromId;
    protected int toId;
    protected MsgType type;

    public Message(int fromId,
                   int toId,
                   MsgType type) {
      this.fromId = fromId;
      this.toId = toId;
      this.type = type;
    }

    public int FromId {
      get { return fromId; }
      set { fromId = value; }
    }

    public int ToId {
      get { return toId; }
      set { toId = value; }
    }

    public MsgType Type {
      get { return type; }
      set { type = value; }
    }
  }
    

  public class RawMessage : Message {
    /// <summary>
    /// Payload as given, not copied; can be null, as in the user-list request Protocol sends.
    /// </summary>
    protected byte [] data;

    public RawMessage(int fromId,
                      int toId,
                      MsgType type,
                      byte [] data) : base(fromId, toId, type) {
      this.data = data;
    }

    public byte [] Data {
      get { return data; }
      set { data = value; }
    }
  }


  public class SysMessage : Message {
    protected byte level;
    protected string text;

    public SysMessage(int fromId,
                      int toId,
                      MsgType type,
                      byte level,
                      string text) : base(fromId, toId, type) {
      this.level = level;
      this.text = text;
    }

    public byte Level {
      get { return level; }
    }
    
    public string Text {
      get { return text; }
    }
  }


  public class UserMessage : Message, IUserMessage {
    protected Proximate.Applications.ISlot user;

    public UserMessage(int fromId,
                       int toId,
                       MsgType type,
                       int userId) : base(fromId, toId, type) {
      // Looked up once, here: an unknown id leaves the field null, and later session changes do
      // not update it. Session.findSlotById checks users before spaces, so a room id returns that
      // room.
      user = Slot.findById(userId);
    }

    public Proximate.Applications.ISlot User {
      get { return user; }
    }
  }


  public class RoomStateMessage : UserMessage {
    protected RoomUpdate update;

    public RoomStateMessage(int fromId,
                            int toId,
                            MsgType type,
                            RoomUpdate update,
                            int userId) : base(fromId, toId, type, userId) {
      this.update = update;
    }

    public RoomUpdate Update {
      get { return update; }
    }
  }


  public class RoomMembersMessage : UserMessage, IRoomMembersMessage {
    protected UserMovement movement;

    public RoomMembersMessage(int fromId,
                              int toId,
                              MsgType type,
                              UserMovement movement,
                              int userId) : base(fromId, toId, type, userId) {
      this.movement = movement;
    }

    public UserMovement Movement {
      get { return movement; }
    }
  }

}
