/*
 * User holds a peer's profile fields and raw avatar bytes; Profile is the local user's version,
 * read from and written back to an XML element. A new User starts disconnected with empty email
 * and info and no avatar. Protocol sends these fields in user-state messages and writes received
 * ones back through the setters.
 */
namespace Proximate.Framework {
  using System;
  using System.Drawing;
  using System.IO;
  using System.Security.Cryptography;
  using System.Xml;
  using Proximate.Applications;
  using Proximate.Messaging;
  using Proximate.Tools;

  public class User : Slot, IUser {
    protected byte [] avatar;
    protected string email;
    protected string info;
    protected UserState state;

    public User(int id, string name) : base(id, name) {
      avatar = null;
      email = "";
      info = "";
      state = UserState.STATE_DISCONNECTED;
    }

    public static IUser findById(int userId) {
      return session.findUserById(userId);
    } 

    public UserState State {
      get { return state; }
      set { state = value; }
    }

    public string Email {
      get { return email; }
      set { email = value; }
    }

    public string Info {
      get { return info; }
      set { info = value; }
    }

    public Bitmap GetBitmapAvatar() {
      if (avatar == null)
        return null;
      else {
        // The bytes are decoded on every call; data that cannot be read as an image returns null
        // instead of throwing.
        Stream avatarStream = new MemoryStream(avatar);
        Bitmap bitmap = null;
        try {
          bitmap = new Bitmap(avatarStream);
        } catch (Exception) {}

        return bitmap;
      }
    }

    public void LoadAvatar(string fileName) {
      FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
      // The array is sized from the file length when opened and filled by a single Read call.
      avatar = new byte[fs.Length];
      fs.Read(avatar, 0, (int)fs.Length);
      fs.Close();
    }
    
    public void SetAvatar(byte [] data) {
      avatar = data;
    }

    public byte [] GetAvatar() {
      return avatar; 
    }
  }

  public class Profile : User {
    protected string password;
    protected XmlElement profileNode;
    
    public Profile(int id, string name) : base(id, name) {}

    /// <summary>
    /// A name element is required, while email, info and base64 avatar are optional; the id starts
    /// at 0.
    /// </summary>
    public Profile(XmlElement profileNode) : base(0, null) {
      this.profileNode = profileNode;

      name = profileNode["name"].InnerText;
      if (profileNode["email"] != null)
        email = profileNode["email"].InnerText;
      if (profileNode["info"] != null)
        info = profileNode["info"].InnerText;
      if (profileNode["avatar"] != null)
        avatar = Convert.FromBase64String(profileNode["avatar"].InnerText);
    }

    /// <summary>
    /// Writes back into the element given at load time, creating missing children; name must
    /// already exist, and a null avatar leaves any stored one untouched.
    /// </summary>
    public void Save() {
      profileNode["name"].InnerText = name;
      Element("email").InnerText = email;
      Element("info").InnerText = info;
      if (avatar != null)
        Element("avatar").InnerText = Convert.ToBase64String(avatar, 0, avatar.Length);
    }

    /// <summary>The profile node's child element of that name, added when the node has none</summary>
    protected XmlNode Element(string name) {
      return profileNode[name] ?? profileNode.AppendChild(profileNode.OwnerDocument.CreateElement(name));
    }

    /// <summary>
    /// Appends new children rather than updating existing ones, so it expects an empty node;
    /// calling it twice duplicates them.
    /// </summary>
    public void Save(XmlElement profileNode, XmlDocument doc) {
      session.getConsole().WriteLine("PRF: Saving profile " + name + "...");
      
      profileNode.AppendChild(doc.CreateElement("name")).InnerText = name;
      profileNode.AppendChild(doc.CreateElement("email")).InnerText = email;
      profileNode.AppendChild(doc.CreateElement("info")).InnerText = info;
      if (avatar != null)
        profileNode.AppendChild(doc.CreateElement("avatar")).InnerText = Convert.ToBase64String(avatar, 0, avatar.Length);
    }
  }
}
