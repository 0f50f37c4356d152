/*
 * Rooms are slots holding a synchronized table of users keyed by id. Session is the root room,
 * slot 0, holding every known user plus a table of spaces; it owns the Protocol, relays between
 * the GUI, the Protocol and the spaces, and installs itself as Slot's static session, which all
 * findById lookups and Space members depend on. A Space is a room with an attached application
 * instance that hears about other users joining and leaving. User ids run 1 to 127 and space ids
 * 128 to 254.
 */
namespace Proximate.Framework {
  using System;
  using System.Collections;
  using System.Windows.Forms;
  using Proximate.Applications;
  using Proximate.Messaging;
  using Proximate.Network;
  using Proximate.Tools;
  
  public class Room : Slot, IRoom {
    /// <summary>
    /// User id to User. Single calls are synchronized; enumerating callers lock the room object,
    /// which addUser and removeUser also lock.
    /// </summary>
    protected Hashtable m_users;

    public Room(int id, string name) : base(id, name) {
      m_users = Hashtable.Synchronized(new Hashtable());
    }

    public Room(Room room) : base(room) {
      // Shares the other room's table rather than copying it, so changes through either show in
      // both.
      m_users = room.m_users;
    }

    public int countUsers() {
      return m_users.Keys.Count;
    }

    public IDictionaryEnumerator GetEnumerator() {
      return m_users.GetEnumerator();
    }

    public void addUser(User user) {
      lock(this) {
        // Hashtable.Add throws ArgumentException on an id already present.
        m_users.Add(user.id, user);
      }
    }

    public void removeUser(User user) {
      lock(this) {
        m_users.Remove(user.id);
      }
    }

    public void removeAll() {
      lock(this) {
        // Replaces the table instead of clearing it, so a room sharing the old one through the
        // copy constructor keeps its users.
        m_users = Hashtable.Synchronized(new Hashtable());
      }
    }

    public bool isUserIn(User user) {
      // Membership is by id, so another User object with the same id counts as present.
      return m_users.Contains(user.id);
    }

    public static IRoom findById(int roomId) {
      return session.findRoomById(roomId);
    }
  }


  public class Session : Room, ISession, IDisposable {
    /// <summary>
    /// Ids 1 to 127 go to users; spaces use 128 up to, not including, 255; 0 is the session itself.
    /// </summary>
    protected static readonly int firstUserId = 0x01;
    protected static readonly int firstRoomId = 0x80;
    protected static readonly int lastSlotId = 0xFF;

    protected Hashtable m_spaces;

    protected Protocol proto;
    protected Profile profile;
    protected IMainApp gui;
    protected IConsole console;
    protected CALROVIO.Utils.UISafeInvoker _invoker;

    public Session(IMainApp gui, IConsole console) : base(0, "[all users]") {
      this.console = console;
      console.WriteLine("SES: Init...");
      m_spaces = Hashtable.Synchronized(new Hashtable());
      this.gui = gui;
      _invoker = new CALROVIO.Utils.UISafeInvoker();
      // From here on every static findById on Slot, User, Room and Space resolves through this
      // session.
      Slot.setSession(this);
    }

    public void PrepareConnection(INetworkAccess network) {
      console.WriteLine("SES: Init Network...");
      Transport transport = new Transport(network, console);
      // The handler is attached before prepareConnection sends the user-list request, so replies
      // arrive at a subscribed handler.
      transport.IncomingMessage += new IncomingMessageEventHandler(network_IncomingMessageEvent);
      proto = new Protocol(this, transport);
      console.WriteLine("SES: Prepare connection...");
      proto.prepareConnection();
    }

    public virtual void Dispose() {
      proto.disconnect();
    }

    public void updateUI() {
      console.WriteLine("SES: updateUI");
      gui.updateUI();
    }

    public void editUserList(ISpace space) {
      console.WriteLine("SES: editUserList");
      DialogResult dr = gui.editUserList(space);
      console.WriteLine("dr = " + dr);
      console.WriteLine("spacename = " + space.name);
      // Only OK broadcasts the edited space; the stored space is not modified here.
      if (dr == DialogResult.OK)
        broadcastSpaceState((Space)space);
    }

    public void editProfile() {
      console.WriteLine("SES: editProfile");
      if (gui.editProfile(profile) == DialogResult.OK) broadcastProfile();
    }

    public void connect(Profile profile) {
      console.WriteLine("SES: connect " + profile.name + " ...");
      this.profile = profile;
      // 0 marks not yet connected; Protocol.confirmConnection later gives this same object its
      // real id.
      this.profile.id = 0;
      proto.connect();
    }

    public void disconnect() {
      proto.disconnect();
    }

    public void sendSpaceMessage(Space space, byte [] msg) {
      console.WriteLine("SES: sendSpaceMessage");
      proto.sendSpaceMessage(space, msg);
    }

    public void broadcastSpaceState(Space space) {
      console.WriteLine("SES: broadcastSpaceState");
      proto.notifySpaceState(space);
    }

    public void broadcastProfile() {
      proto.sendProfile();
    }

    protected void notifySpaces(Message msg) {
      console.WriteLine("SES: notifySpaces");
      lock(m_spaces) {
        foreach (DictionaryEntry de in m_spaces) {
          Space space = (Space)de.Value;
          // Each space passes the message on to its app, if it has one.
          space.incomingInfo(msg);
        }
      }
    }

    protected void network_IncomingMessageEvent(object sender, IncomingMessageEventArgs e) {
      console.WriteLine("SES: network_IncomingMessageEvent");
      // Decoding is deferred through the invoker instead of running on the thread that raised the
      // event; interpretMessageAsync gets the same sender and arguments.
      _invoker.BeginInvoke(new EventHandler(interpretMessageAsync), sender, e);
    }

    protected void interpretMessageAsync(object sender, EventArgs e) {
      console.WriteLine("SES: interpretMessageAsync");
      IncomingMessageEventArgs ev = (IncomingMessageEventArgs)e;
      Message im = proto.interpretMessage(ev);
      if (im != null)
        notifySpaces(im);
    }

    public int findAvailableUserId() {
      int found = -1;
      // First id from 1 to 127 missing from m_users, or -1 when all are taken; with users 1, 2 and
      // 4 the result is 3.
      for (int id=firstUserId; id<firstRoomId; id++)
        if (!m_users.Contains(id)) {
          found = id;
          break;
        }
      return found;
    }

    public int findAvailableRoomId() {
      int found = -1;
      // Same scan over 128 to 254 against the spaces; -1 when full, which createSpace uses as-is.
      for (int id=firstRoomId; id<lastSlotId; id++)
        if (!m_spaces.Contains(id)) {
          found = id;
          break;
        }
      return found;
    }

    public ISlot findSlotById(int slotId) {
      // Users are checked before spaces, so an id present in both gives the user.
      if (m_users.Contains(slotId))
        return (User)m_users[slotId];
      else if (m_spaces.Contains(slotId))
        return (Room)m_spaces[slotId];
      else
        return null;
    }

    public IUser findUserById(int userId) {
      // The Hashtable indexer yields null for a missing key, so unknown ids give null rather than
      // throwing.
      return (User)m_users[userId];
    }

    public IRoom findRoomById(int roomId) {
      return (Room)m_spaces[roomId];
    }

    public ISpace findSpaceById(int spaceId) {
      Space space = (Space)m_spaces[spaceId];
      // A known space is still hidden unless the local profile is a member; Space.findById relies
      // on this filter.
      if (space != null && space.isUserIn(profile))
        return space;
      else
        return null;
    }

    public IDictionaryEnumerator getSpacesEnumerator() {
      return m_spaces.GetEnumerator();
    }

    public IDictionaryEnumerator getAppsEnumerator() {
      return gui.AppsEnumerator;
    }

    public IAppFactoryStub findAppFactoryById(string appId) {
      return gui.findAppFactoryById(appId);
    }

    public IConsole getConsole() {
      return console;
    }

    public IUser getProfile() {
      return profile;
    }

    public int countSpaces() {
      return m_spaces.Count;
    }

    public void createSpace(string name, string appId) {
      // The app is attached and the local profile added before storing; the state goes out only if
      // the user-list dialog returns OK.
      Space space = new Space(findAvailableRoomId(), name);
      space.attachAppInstance(appId);
      space.addUser(profile);
      addSpace(space);
      editUserList(space);
    }

    public void addSpace(Space space) {
      lock(this) {
        m_spaces.Add(space.id, space);
      }
    }

    public void leaveSpace(Space space) {
      // Only a clone is changed and broadcast. The clone shares the app instance, so removing the
      // profile from it deactivates that shared instance while the stored space keeps its members.
      Space newSpace = (Space)space.Clone();
      newSpace.removeUser(profile);
      proto.notifySpaceState(newSpace);
    }

    public void removeSpace(Space space) {
      lock(this) {
        m_spaces.Remove(space.id);
      }
    }
  }



  public class Space : Room, ISpace, ICloneable {
    protected IAppInstance m_app;
    protected string m_appId;

    public object Clone() {
       // Shares the app instance and id but gets its own copy of the user table, so membership
       // edits on the clone leave the original alone.
       Space clone = new Space(id, name);
       clone.m_app = m_app;
       clone.m_appId = m_appId;
       clone.m_users = (Hashtable)m_users.Clone();
       return clone;
    }

    public Space(int id, string name) : base(id, name) {
      m_app = null;
      m_appId = null;
    }

    public void attachAppInstance(IAppFactoryStub appFactory) {
      m_app = appFactory.CreateInstance(this);
      // The stored app id comes from the created instance's info, not from any requested id.
      m_appId = m_app.getAppInfo().id;
      session.getConsole().WriteLine("SPC: attached " + m_appId + " to space " + id);
    }

    public void attachAppInstance(string appId) {
      // The factory is looked up in the GUI's registry through the session.
      IAppFactoryStub appFactory = session.findAppFactoryById(appId);
      attachAppInstance(appFactory);
    }

    public void activate() {
      m_app.activate();
    }

    public void deactivate() {
      if (m_app != null) m_app.deactivate();
    }

    public void incomingMessage(IByteStreamReader msg) {
      if (m_app != null) m_app.incomingMessage(msg);
    }

    public void incomingInfo(Message info) {
      if (m_app != null) m_app.incomingInfo(info);
    }

    public string appId {
      get { return m_appId; }
    }

    public static ISpace findById(int spaceId) {
      return session.findSpaceById(spaceId);
    }

    /// <summary>
    /// Declared without override, so a call through a Room-typed reference runs Room.addUser and
    /// notifies nothing. The local user joining sends no notice; anyone else sends USER_ADDED to
    /// the app.
    /// </summary>
    public void addUser(User user) {
      lock(this) {
        m_users.Add(user.id, user);
        if (user.id != session.getProfile().id)
          incomingInfo(new RoomMembersMessage(0, 0, MsgType.MSG_ROOM_ADD_USER, UserMovement.USER_ADDED, user.id));
      }
    }

    public void removeUser(User user) {
      lock(this) {
        // Removing the local user deactivates and detaches the app; anyone else sends USER_QUIT to
        // the app before leaving the table.
        if (user.id == session.getProfile().id) {
          deactivate();
          m_app = null;
        } else
          incomingInfo(new RoomMembersMessage(0, 0, MsgType.MSG_ROOM_DEL_USER, UserMovement.USER_QUIT, user.id));
        m_users.Remove(user.id);
      }
    }

    public IUser getMyself() {
      return session.getProfile();
    }

    public ISession getSession() {
      return session;
    }

    public void sendMessage(byte [] msg) {
      ((Session)session).sendSpaceMessage(this, msg);
    }

    public void manageUserList() {
      ((Session)session).editUserList((Space)Clone());
    }

    public void editProfile() {
      session.editProfile();
    }

    public void leave() {
      ((Session)session).leaveSpace(this);
    }
  }
}
