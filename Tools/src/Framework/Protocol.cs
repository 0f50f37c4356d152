/*
 * Encodes the local user's profile and space states into byte messages for the Transport, and
 * decodes incoming messages into changes to the Session's users and spaces. The expected order is
 * prepareConnection, which calls transport.connect and asks peers for their profiles, then
 * connect, whose one-shot timer later takes the lowest free user id and broadcasts the profile.
 * Until that timer fires, me is null, myId is 0 and sendProfile sends nothing. Ids go on the wire
 * as single bytes, so only values 0 to 255 round-trip.
 */
namespace Proximate.Framework {
  using System;
  using System.Collections;
  using System.Threading;
  using System.Windows.Forms;
  using Proximate.Network;
  using Proximate.Tools;
  using Proximate.Messaging;

  public class Protocol {
    /// <summary>
    /// Milliseconds between connect and confirmConnection, during which profile replies can
    /// register their users so findAvailableUserId skips their ids.
    /// </summary>
    protected static readonly int connectionWait = 1000;

    protected User me;
    protected Transport transport;
    protected Session session;
    protected System.Threading.Timer timer;

    protected IConsole console;

    public Protocol(Session session,
                    Transport transport) {
      me = null;
      this.session = session;
      this.transport = transport;
      console = session.getConsole();
    }

    public void prepareConnection() {
      console.WriteLine("PRO: Prepare connection...");
      transport.connect();
      requestUserList();
    }

    public void requestUserList() {
      console.WriteLine("PRO: Request user list");
      // The request has ids 0 and no payload; a peer that receives it while it has a local user
      // answers with its profile (MSG_REQ_USERS_LIST case below).
      transport.sendMessage(new RawMessage(0,0,MsgType.MSG_REQ_USERS_LIST,null));
    }

    public void connect() {
      console.WriteLine("PRO: Connect()");
      // Due after connectionWait with period Timeout.Infinite, so confirmConnection runs exactly
      // once, on a thread-pool thread.
      timer = new System.Threading.Timer(new TimerCallback(confirmConnection), this, connectionWait, Timeout.Infinite);

      console.WriteLine("PRO: Waiting for users...");
    }

    protected void confirmConnection(object timer) {
      console.WriteLine("PRO: Connected with id=" + session.findAvailableUserId());
      this.timer.Dispose();
     
      // me is the session's profile object itself, so the id and state set here are also seen
      // through Session.getProfile.
      me = (User)session.getProfile();
      me.id = session.findAvailableUserId();
      me.State = UserState.STATE_ONLINE;

      sendProfile();
    }

    public void sendSpaceMessage(Space space, byte [] msg) {
      console.WriteLine("PRO: Space #" + space.id + " message");
      transport.sendMessage(new RawMessage(myId, space.id, MsgType.MSG_ROOM_MESSAGE, msg));
    }
    
    public void notifySpaceState(Space newSpace) {
      console.WriteLine("PRO: Send space #" + newSpace.id + " state");
      IByteStreamWriter wmsg = new ByteStreamWriter(4 + 255 // id, two string lengths, member count, at most 255 member ids
                + System.Text.Encoding.UTF8.GetByteCount(newSpace.name)
                + System.Text.Encoding.UTF8.GetByteCount(newSpace.appId));
      // Layout read back by the MSG_ROOM_STATE case: id byte, name, appId, member count byte, then
      // one byte per member id. Example: space 128 named "chat" with users 1 and 3 gives 128,
      // "chat", appId, 2, then 1 and 3 in table order.
      wmsg.pushByte((byte)newSpace.id);
      wmsg.pushString(newSpace.name);
      wmsg.pushString(newSpace.appId);

      // Room and Space add/remove lock the same space object, so the count and the id list cannot
      // disagree.
      lock (newSpace) {
        wmsg.pushByte((byte)newSpace.countUsers());
        foreach (System.Collections.DictionaryEntry de in newSpace)
          wmsg.pushByte((byte)(int)de.Key);
      }

      // Sent to slot 0, the all-users room.
      transport.sendMessage(new RawMessage(myId, 0, MsgType.MSG_ROOM_STATE, wmsg.getDataCopy()));
    }

    public int myId {
      // 0 means no local user yet; it is also the session's own slot id.
      get { return (me==null) ? 0 : me.id; }
    }

    public void sendProfile() {
      // Nothing is sent before confirmConnection assigns an id, or after disconnect clears me.
      if (me == null || me.id == 0)
        return;
      
      console.WriteLine("PRO: SendProfile");
      console.WriteLine("PRO: myId=" + myId);
      console.WriteLine("PRO: State=" + me.State);
      console.WriteLine("PRO: name=" + me.name);
      
      int avatarLen = (me.GetAvatar() != null) ? me.GetAvatar().Length : 0;
      // 20 bytes leave room for the three leading bytes, the four-byte avatar length and
      // pushString's per-string overhead, on top of each string's UTF-8 size and the avatar.
      int len = 20
                + System.Text.Encoding.UTF8.GetByteCount(me.name)
                + System.Text.Encoding.UTF8.GetByteCount(me.Email)
                + System.Text.Encoding.UTF8.GetByteCount(me.Info)
                + avatarLen; 
      IByteStreamWriter wmsg = new ByteStreamWriter(len);
      // Field order must match the MSG_USER_STATE case: id, state, unused byte, name, email, info,
      // avatar length, avatar bytes.
      wmsg.pushByte((byte)myId);
      wmsg.pushByte((byte)me.State);
      wmsg.pushByte(0); // not displayed, wrote just for consistency
      wmsg.pushString(me.name);
      wmsg.pushString(me.Email);
      wmsg.pushString(me.Info);

      if (me.State == UserState.STATE_DISCONNECTED)
        avatarLen = 0; // do not broadcast avatar on quit
      
      // On disconnect a length of 0 is written even though the buffer was sized for the avatar.
      wmsg.pushInt(avatarLen);
      if (avatarLen > 0)
        wmsg.pushArray(me.GetAvatar());

      transport.sendMessage(new RawMessage(myId, 0, MsgType.MSG_USER_STATE, wmsg.getDataCopy()));
    }

    public void disconnect() {
      console.WriteLine("PRO: Disconnecting...");
      
      if (me == null)
        return;

      transport.disconnect();
      
      // Peers that read this disconnected state remove the user; clearing me afterwards returns
      // myId to 0.
      me.State = UserState.STATE_DISCONNECTED;
      sendProfile();
      me = null;
    }

    /// <summary>
    /// Acts on the session directly for each type; msg is not assigned in any case, so the result
    /// is null.
    /// </summary>
    public Message interpretMessage(IncomingMessageEventArgs receivedMsg) {
      ByteStreamReader rmsg = new ByteStreamReader(receivedMsg.Data);
      int toId = receivedMsg.ToId;   
      console.WriteLine("PRO: interpretMessage toId=" + toId);
      int fromId = receivedMsg.FromId;
      MsgType type = receivedMsg.Type;
      console.WriteLine("PRO: type=" + type);
      
      Message msg = null;

      switch (type) {
        case MsgType.MSG_RAW_MESSAGE:
          // An unknown sender becomes a disconnected placeholder user with that id, which keeps
          // findAvailableUserId from handing it out; a known sender is only logged.
          User user = (User)User.findById(fromId);
          if (user == null) {
            user = new User(fromId, "(unknown user)");
            user.State = UserState.STATE_DISCONNECTED;

            session.addUser(user);
            console.WriteLine("PRO: /!\\ Added a DUMMY USER @ " + fromId);
            session.updateUI();
          }
          else
            console.WriteLine("PRO: /!\\ Corrupted msg from user #" + fromId);
          break;
        
        case MsgType.MSG_ROOM_MESSAGE:
          // Space.findById returns only spaces the local profile belongs to, so messages for other
          // or unknown rooms are dropped.
          int roomId = toId;
          Space room = (Space)Space.findById(roomId);
          if (room != null)
            room.incomingMessage(rmsg);
          break;

        case MsgType.MSG_SYS_MESSAGE:
          // level is read only to advance the stream; MessageBox.Show blocks until the box is
          // closed.
          byte level = rmsg.nextByte();
          string text = rmsg.nextString();
          MessageBox.Show(text, "Proximate Network Message");
          break;

        case MsgType.MSG_USER_STATE:
          byte userId = rmsg.nextByte();
          if (userId == 0) { // corruption check: avatar->userid control byte
            console.WriteLine("PRO: /!\\ Corrupted msg from user #" + fromId);
            // Recovery is to ask every peer to resend its profile.
            requestUserList();
          }
          else {
            byte state = rmsg.nextByte();
            byte displayed = rmsg.nextByte();
            string userName = rmsg.nextString();
            string email = rmsg.nextString();
            string info = rmsg.nextString();
            int avatarLen = rmsg.nextInt();
            byte [] avatar = null;
            
            // Only a positive length that fits in the remaining bytes is read; otherwise avatar
            // stays null, which also clears any avatar the user had.
            if (avatarLen > 0 && avatarLen <= rmsg.RemainingLength) {
              avatar = new byte[avatarLen];
              for (int i=0; i<avatarLen; i++)
                avatar[i] = rmsg.nextByte();
            }

            User u = (User)User.findById(userId);
            
            // An unknown id is added even when its state is disconnected; only known users are
            // removed on disconnect.
            if (u == null) {
              u = new User(userId, userName);
              u.State = (UserState)state;
              u.Email = email;
              u.Info = info;
              u.SetAvatar(avatar);

              session.addUser(u);
              console.WriteLine("PRO: Added " + userName);
            }
            else {
              u.name = userName;
              u.State = (UserState)state;
              u.Email = email;
              u.Info = info;
              u.SetAvatar(avatar);

              // A known user reporting disconnected leaves the session; updateUI then runs twice
              // for this message.
              if (state == (byte)UserState.STATE_DISCONNECTED) {
                session.removeUser(u);
                session.updateUI();
              }

              console.WriteLine("PRO: Updated " + userName);
            }
            
            session.updateUI();
          }
          break;

        case MsgType.MSG_ROOM_STATE:
          byte msgroomId = rmsg.nextByte();
          string roomName = rmsg.nextString();
          string appId = rmsg.nextString();
          byte numberUsers = rmsg.nextByte(); 
          // A scratch space built from the message; member ids not yet known as users are skipped,
          // and its addUser calls reach no app since none is attached.
          Space newroom = new Space(msgroomId, roomName);

          for (int k=0; k<numberUsers; k++) {
            byte kId = rmsg.nextByte();
            User u = (User)User.findById(kId);
            if (u != null)
              newroom.addUser(u);
          }
          
          // Unknown room with members: stored, with the app attached if the local user is listed.
          // Known room with no members: removed, its app deactivated first if the local user was
          // in it. Otherwise name, app and membership follow the message.
          Space oldroom = (Space)session.findRoomById(msgroomId);
          if (oldroom == null) {
            if (numberUsers > 0) {
              if (newroom.isUserIn(me))
                newroom.attachAppInstance(appId);
              session.addSpace(newroom);
            }
          }
          else {
            if (numberUsers==0) {
              if (oldroom.isUserIn(me)) {
                oldroom.deactivate();
              }
              session.removeSpace(oldroom);
            }
            else {
              oldroom.name = newroom.name;
              if (!oldroom.isUserIn(me) && newroom.isUserIn(me))
                oldroom.attachAppInstance(appId);
              // Enumerating a clone lets removeUser change oldroom's table safely. Example: old
              // {1,2,3}, new {2,4}: 1 and 3 are removed, 4 added, 2 kept, each change notifying
              // the room's app.
              Space oldroomClone = (Space)oldroom.Clone();
              foreach (System.Collections.DictionaryEntry de in oldroomClone)
                if (!newroom.isUserIn((User)de.Value))
                  oldroom.removeUser((User)de.Value);
              foreach (System.Collections.DictionaryEntry de in newroom)
                if (!oldroom.isUserIn((User)de.Value))
                  oldroom.addUser((User)de.Value);
            }
          }

          session.updateUI();
          break;

        case MsgType.MSG_REQ_USERS_LIST:
          if (me != null)
            sendProfile(); // send my state (because of the broadcast)
          break;
      }
      
      return msg;
    }
  }
}
