// Part of the OMNE stand-in (stubs/Omne): the verse (a named object store with encyclopaedias,
// callouts and channels), its generator, and the encyclopaedias that find pages and callbacks by
// name through reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using com.prideren.omne.omnechannel;

namespace com.prideren.omne.om {

public class OMNEVerseGenerator {
  [ThreadStatic] private static string PRI_sAdminSrvr;
  [ThreadStatic] private static bool PRI_bOpenAdmin;
  [ThreadStatic] private static bool PRI_bEncryptAdmin;

  public static void setAdminClnt(string sAdminSrvr) { PRI_sAdminSrvr = sAdminSrvr; }
  public static void openAdminClnt(bool bOpen) { PRI_bOpenAdmin = bOpen; }
  public static void encryptAdminClnt(bool bEncrypt) { PRI_bEncryptAdmin = bEncrypt; }

  public static OMNEVerse create(string sAdmin) {
    return new OMNEVerse(sAdmin, PRI_sAdminSrvr, PRI_bOpenAdmin, PRI_bEncryptAdmin);
  }
}

public class OMNEVerse {
  protected internal string PRO_sAdmin, PRO_sAdminSrvr;
  protected internal bool PRO_bOpenAdmin, PRO_bEncryptAdmin;
  protected internal object PRO_oCaller;
  private Dictionary<string, object> PRI_oObjects = new Dictionary<string, object>();
  private Dictionary<string, OMEnc> PRI_oEncs = new Dictionary<string, OMEnc>();
  private List<OMCallOut> PRI_oCallOuts = new List<OMCallOut>();
  protected internal Dictionary<string, OmneChannel> PRO_oChannels = new Dictionary<string, OmneChannel>();

  protected internal OMNEVerse(string sAdmin, string sAdminSrvr, bool bOpenAdmin, bool bEncryptAdmin) {
    PRO_sAdmin = sAdmin;
    PRO_sAdminSrvr = sAdminSrvr;
    PRO_bOpenAdmin = bOpenAdmin;
    PRO_bEncryptAdmin = bEncryptAdmin;
  }

  public object OMfetchObject(string sName) {
    lock (PRI_oObjects) {
      object oObj;
      return PRI_oObjects.TryGetValue(sName, out oObj) ? oObj : null;
    }
  }

  public void OMstoreObject(string sName, object oObj) {
    lock (PRI_oObjects) {
      PRI_oObjects[sName] = oObj;
    }
  }

  public void OMremoveObject(string sName) {
    lock (PRI_oObjects) {
      PRI_oObjects.Remove(sName);
    }
  }

  public OMEnc OMgetPageEnc(string sName) {
    return getOrMakeEnc(sName);
  }

  public OMEnc OMgetCallbackEnc(string sName) {
    return getOrMakeEnc(sName);
  }

  public void OMaddPageEnc(OMEnc oEnc) {
    lock (PRI_oEncs) {
      if (PRI_oEncs.ContainsKey(oEnc.OMgetName())) {
        throw OMErrors.OMcreate(8, this, "OMaddPageEnc");
      }
      PRI_oEncs[oEnc.OMgetName()] = oEnc;
    }
  }

  public OMEnc OMgetEnc(string sName) {
    lock (PRI_oEncs) {
      OMEnc oEnc;
      return PRI_oEncs.TryGetValue(sName, out oEnc) ? oEnc : null;
    }
  }

  public void OMremoveEnc(string sName) {
    lock (PRI_oEncs) {
      PRI_oEncs.Remove(sName);
    }
  }

  // a new callout of the caller's own (src/ asks for no shared one)
  public OMCallOut OMgetCallOut(bool bShared) {
    lock (PRI_oCallOuts) {
      OMCallOut oCallOut = new OMCallOut();
      PRI_oCallOuts.Add(oCallOut);
      return oCallOut;
    }
  }

  public void OMputCallOut(OMCallOut oCallOut) {
    lock (PRI_oCallOuts) {
      PRI_oCallOuts.Remove(oCallOut);
    }
    oCallOut.OMclose();
  }

  public void OMsetCaller(object oCaller) {
    PRO_oCaller = oCaller;
  }

  public void OMshutdown() {
    List<OmneChannel> oChannels;
    lock (PRO_oChannels) {
      oChannels = new List<OmneChannel>(PRO_oChannels.Values);
    }
    foreach (OmneChannel oChannel in oChannels) {
      try {
        oChannel.clean();
      } catch (OMException) {
      }
    }
    lock (PRI_oCallOuts) {
      foreach (OMCallOut oCallOut in PRI_oCallOuts) {
        oCallOut.OMclose();
      }
      PRI_oCallOuts.Clear();
    }
  }

  private OMEnc getOrMakeEnc(string sName) {
    lock (PRI_oEncs) {
      if (!PRI_oEncs.ContainsKey(sName)) {
        PRI_oEncs[sName] = new OMEnc(this, sName);
      }
      return PRI_oEncs[sName];
    }
  }
}

// packages (namespaces, searched in order) and page refs (name to page class and help)
public class OMEnc {
  protected internal OMNEVerse PRO_oVerse;
  protected internal string PRO_sName;
  protected internal List<string> PRO_oPackages = new List<string>();
  protected internal Dictionary<string, string[]> PRO_oRefs = new Dictionary<string, string[]>();
  protected internal Dictionary<string, object> PRO_oCache = new Dictionary<string, object>();

  public OMEnc(OMNEVerse oVerse, string sName) {
    PRO_oVerse = oVerse;
    PRO_sName = sName;
  }

  public string OMgetName() {
    return PRO_sName;
  }

  public void OMaddPackage(string sPackage) {
    lock (this) {
      if (PRO_oPackages.Contains(sPackage)) {
        throw OMErrors.OMcreate(8, this, "OMaddPackage");
      }
      PRO_oPackages.Add(sPackage);
    }
  }

  public void OMaddPageRef(string sRef) {
    OMaddPageRef(sRef, sRef, "", 0, false);
  }

  // iLevel and bSecure are accepted as the runtime's callers pass them; the stand-in keeps no use for them
  public void OMaddPageRef(string sRef, string sPage, string sHelp, int iLevel, bool bSecure) {
    lock (this) {
      if (PRO_oRefs.ContainsKey(sRef)) {
        throw OMErrors.OMcreate(8, this, "OMaddPageRef");
      }
      PRO_oRefs[sRef] = new string[] { sPage, sHelp };
    }
  }

  public void OMremovePageRef(string sRef) {
    lock (this) {
      if (!PRO_oRefs.Remove(sRef)) {
        throw OMErrors.OMcreate(7, this, "OMremovePageRef");
      }
    }
  }

  public bool OMhasPageRef(string sRef) {
    lock (this) {
      return PRO_oRefs.ContainsKey(sRef);
    }
  }

  // the object for a ref: the cached one, else the first package holding a class of the page's name
  public object OMlookUp(string sRef) {
    lock (this) {
      if (!PRO_oRefs.ContainsKey(sRef)) {
        throw OMErrors.OMcreate(7, this, "OMlookUp");
      }
      string sPage = PRO_oRefs[sRef][0];
      object oObj = getCachedObject(sPage);
      if (oObj != null) {
        return oObj;
      }
      foreach (string sPackage in PRO_oPackages) {
        try {
          oObj = createInstance(sPackage, sPage);
        } catch (OMException e) {
          if (e.OMgetLastError() != 7) {
            throw;
          }
          continue;
        }
        PRO_oCache[sPage] = oObj;
        return oObj;
      }
      throw OMErrors.OMcreate(7, this, "OMlookUp");
    }
  }

  protected virtual object getCachedObject(string sPage) {
    object oObj;
    return PRO_oCache.TryGetValue(sPage, out oObj) ? oObj : null;
  }

  // a class package.page of a loaded assembly, or of one that a loaded assembly references
  protected virtual object createInstance(string sPackage, string sPage) {
    Assembly[] aoLoaded = AppDomain.CurrentDomain.GetAssemblies();
    List<Assembly> oAsms = new List<Assembly>(aoLoaded);
    foreach (Assembly oAsm in aoLoaded) {
      foreach (AssemblyName oRef in oAsm.GetReferencedAssemblies()) {
        try {
          oAsms.Add(Assembly.Load(oRef));
        } catch (Exception) {
        }
      }
    }
    foreach (Assembly oAsm in oAsms) {
      Type oType = oAsm.GetType(sPackage + "." + sPage);
      if (oType != null) {
        return Activator.CreateInstance(oType);
      }
    }
    throw OMErrors.OMcreate(7, this, "createInstance");
  }
}

public class OMLexedEnc : OMEnc {
  public OMLexedEnc(OMNEVerse oVerse, string sName) : base(oVerse, sName) {
  }

  protected virtual void initOMLexedEnc() {
    lock (this) {
      PRO_oCache.Clear();
    }
  }
}

}
