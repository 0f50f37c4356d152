/*
 * Loads an assembly from a file and adopts the first type, in GetTypes order, that exposes public
 * Initialize, Dispose, GetAppInfo and CreateInstance methods, creating one instance of it through
 * its parameterless constructor. LoadApplicationFrom must return true before any other member is
 * called, because each member invokes a cached MethodInfo on that instance.
 */
namespace Proximate.Framework  {
  using System;
  using System.Reflection;
  using System.Drawing;
  using System.Windows.Forms;
  using Proximate.Applications;

  public class AppFactoryStub : IAppFactoryStub, IDisposable {
    private Assembly assembly;
    private Type appFactoryClass;
    private Object appFactory;
    private MethodInfo getAppInfoMethod;
    private MethodInfo initializeMethod;
    private MethodInfo disposeMethod;
    private MethodInfo createInstanceMethod;
    private MethodInfo getIconMethod;

    public bool LoadApplicationFrom(string filename) {
      assembly = Assembly.LoadFrom(filename);

      // A type lacking a required method is skipped, and so is any type where a step throws, such
      // as an overloaded name making GetMethod ambiguous or a failing constructor; fields set
      // while trying it stay set.
      foreach (Type i in assembly.GetTypes()) {
        try {
          initializeMethod = i.GetMethod("Initialize");
          if (initializeMethod == null)
            continue;
          disposeMethod = i.GetMethod("Dispose");
          if (disposeMethod == null)
            continue;
          getAppInfoMethod = i.GetMethod("GetAppInfo");
          if (getAppInfoMethod == null)
            continue;
          createInstanceMethod = i.GetMethod("CreateInstance");
          if (createInstanceMethod == null)
            continue;
          // Optional: when absent, the field stays null and GetIcon returns null.
          getIconMethod = i.GetMethod("GetIcon");
          
          appFactoryClass = i;
          appFactory = Activator.CreateInstance(appFactoryClass);
          
          return true;
        }
        catch (Exception) {
            continue;
        }
      }      
      return false;
    }

    public IAppInstance CreateInstance(ISpace space) {
      return (IAppInstance)createInstanceMethod.Invoke(appFactory, new Object[] { space });
    }

    public void Initialize() {
      initializeMethod.Invoke(appFactory, null);
    }

    public void Dispose() {
      disposeMethod.Invoke(appFactory, null);
    }

    public AppInfo GetAppInfo() {
      return (AppInfo)getAppInfoMethod.Invoke(appFactory, null);
    }

    public Image GetIcon() {
      if (getIconMethod == null)
        return null;
      else
        return (Image)getIconMethod.Invoke(appFactory, null);
    }

  }

}
