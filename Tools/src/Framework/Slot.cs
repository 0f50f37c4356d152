/*
 * Base for users and rooms: an id, a name, and one static session shared by all slots that the
 * static findById lookups query. setSession must run before any lookup; Session's constructor
 * calls it.
 */
namespace Proximate.Framework {
  using System.Security.Cryptography;
  using Proximate.Applications;
  using Proximate.Messaging;
  using Proximate.Tools;

  public abstract class Slot : ISlot {
    protected int m_id;
    protected string m_name;
    protected static Proximate.Applications.ISession session;
    
    protected Slot(int id, string name) {
      m_id = id;
      m_name = name;
    }

    protected Slot(Slot slot) {
      m_id = slot.id;
      m_name = slot.name;
    }

    public int id {
      get { return m_id; }
      set { m_id = value; }
    }

    public string name {
      get { return m_name; }
      set { m_name = value; }
    }

    public static ISlot findById(int slotId) {
      return session.findSlotById(slotId);
    }

    public static void setSession(ISession session) {
      Slot.session = session;
    }
  }
}
