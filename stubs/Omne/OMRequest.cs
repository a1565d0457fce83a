// Part of the OMNE stand-in (stubs/Omne): a request of the OMNE runtime, its answers, completion,
// time-out clock and suspension. Written from its callers in src/ and from STANDIN.md.
using System;
using System.Collections.Generic;
using System.Text;

namespace com.prideren.omne.om {

public class OMRequest : Observable {
  public const string OM_SUSPENDED = "-1"; // the status (32767) of a suspended answer

  private OMNM PRI_oRqNM;
  private bool PRI_bAutoResume;
  private bool PRI_bStoreRps;
  private string PRI_sId;
  private object PRI_oContext;
  private object PRI_oCbObj;
  private long PRI_lTimeOut;
  private int PRI_iMaxRpCount;
  private int PRI_iRpCount;
  private List<OMNM> PRI_oRps = new List<OMNM>();
  private bool PRI_bDone;
  private bool PRI_bSuspended;
  private string PRI_sSuspKey;
  private DateTime PRI_oClock;

  // bTrack is accepted as the runtime's callers pass it; the stand-in has no use for it
  public OMRequest(OMNM oRqNM, bool bAutoResume, bool bStoreRps, bool bTrack, string sId, object oContext) {
    PRI_oRqNM = oRqNM.OMcopy();
    PRI_bAutoResume = bAutoResume;
    PRI_bStoreRps = bStoreRps;
    PRI_sId = sId;
    PRI_oContext = oContext;
  }

  public string OMgetId() { return PRI_sId; }
  public object OMgetContext() { return PRI_oContext; }
  public void OMsetCbObj(object oCbObj) { PRI_oCbObj = oCbObj; }
  public object OMgetCbObj() { return PRI_oCbObj; }
  public void OMsetTimeOut(long lTimeOut) { PRI_lTimeOut = lTimeOut; }
  public long OMgetTimeOut() { return PRI_lTimeOut; }
  public void OMsetMaxRpCount(int iMax) { PRI_iMaxRpCount = iMax; }
  public bool OMisAutoResuming() { return PRI_bAutoResume; }
  public bool OMstoringRpMsgs() { return PRI_bStoreRps; }

  public OMNM OMgetRqNM() {
    lock (this) {
      OMNM oNm = PRI_oRqNM.OMcopy();
      oNm.OMaddData(32760, PRI_sId);
      return oNm;
    }
  }

  public void OMsetRqNM(OMNM oRqNM) {
    lock (this) {
      PRI_oRqNM = oRqNM.OMcopy();
    }
  }

  // the request for these keys only, under the same id
  public OMNM OMcreateRqNM(OMField[] aoKeys) {
    lock (this) {
      OMNM oNm = PRI_oRqNM.OMcopy();
      foreach (OMField oKey in aoKeys) {
        oNm.PRO_oFlds.RemoveAll(f => f.PRO_iId == oKey.PRO_iId);
      }
      foreach (OMField oKey in aoKeys) {
        oNm.OMaddData(oKey);
      }
      oNm.OMaddData(32760, PRI_sId);
      return oNm;
    }
  }

  public void OMupdateRqNM(OMField[] aoKeys) {
    lock (this) {
      foreach (OMField oKey in aoKeys) {
        PRI_oRqNM.OMaddData(oKey);
      }
    }
  }

  public void OMdeleteFromRqNM(OMField[] aoKeys) {
    lock (this) {
      foreach (OMField oKey in aoKeys) {
        int iAt = PRI_oRqNM.PRO_oFlds.FindIndex(f => f.PRO_iId == oKey.PRO_iId && f.OMgetDataString() == oKey.OMgetDataString());
        if (iAt >= 0) {
          PRI_oRqNM.PRO_oFlds.RemoveAt(iAt);
        }
      }
    }
  }

  // true when oNm answers this request; counts it, keeps it, notes suspension or completion
  public bool OMconsume(OMNM oNm) {
    int iKeys = oNm.OMgetFieldCount(32760);
    if (iKeys == 0 || oNm.OMgetDataString(32760, iKeys - 1) != PRI_sId) {
      return false;
    }
    lock (this) {
      PRI_iRpCount++;
      if (PRI_bStoreRps) {
        PRI_oRps.Add(oNm.OMcopy());
      }
      PRI_bSuspended = oNm.OMgetDataString(32767, 0) == OM_SUSPENDED;
      if (PRI_bSuspended) {
        PRI_sSuspKey = oNm.OMgetDataString(32747, 0);
      } else if (oNm.OMgetDataString(32765, 0) == "1" || (PRI_iMaxRpCount > 0 && PRI_iRpCount >= PRI_iMaxRpCount)) {
        PRI_bDone = true;
      }
    }
    return true;
  }

  public bool OMisDone() { lock (this) { return PRI_bDone; } }
  public bool OMisSuspended() { lock (this) { return PRI_bSuspended; } }
  public string OMgetSuspKey() { lock (this) { return PRI_sSuspKey; } }

  // a suspended answer without a key is one the router goes on with by itself
  public bool OMpassThruAutoRes() { lock (this) { return PRI_bSuspended && PRI_sSuspKey == null; } }

  public void OMreset() {
    lock (this) {
      PRI_iRpCount = 0;
      PRI_oRps.Clear();
      PRI_bDone = false;
      PRI_bSuspended = false;
      PRI_sSuspKey = null;
    }
  }

  public void OMstartClock() {
    lock (this) {
      PRI_oClock = DateTime.Now;
    }
    setChanged();
  }

  public OMNM OMgetResumeRq() {
    return buildKeyRq("resume", OMgetSuspKey());
  }

  public OMNM OMgetAbortRq() {
    return buildKeyRq("abort", OMgetSuspKey());
  }

  public static bool OMhasResumeRq(OMNM oNm) {
    return oNm.OMgetDataString(32767, 0) == OM_SUSPENDED && oNm.OMgetDataString(32747, 0) != null;
  }

  public static OMNM OMgetAbortRq(OMNM oNm) {
    return buildKeyRq("abort", oNm.OMgetDataString(32747, 0));
  }

  private static OMNM buildKeyRq(string sName, string sKey) {
    if (sKey == null) {
      return null;
    }
    OMNM oNm = new OMNM();
    oNm.OMaddData(0, sName);
    oNm.OMaddData(32747, sKey);
    return oNm;
  }

  public void OMdump(bool bAll, StringBuilder oBuf) {
    lock (this) {
      oBuf.Append("      Request id : " + PRI_sId + "\n");
      oBuf.Append("         Request : " + PRI_oRqNM.ToString() + "\n");
      oBuf.Append("        Time-out : " + PRI_lTimeOut + (PRI_lTimeOut > 0 ? " ms, clock started " + PRI_oClock.ToString("HH:mm:ss.fff") : "") + "\n");
      oBuf.Append("         Answers : " + PRI_iRpCount + "\n");
      oBuf.Append("           State : " + (PRI_bSuspended ? "suspended, key " + PRI_sSuspKey : PRI_bDone ? "done" : "pending") + "\n");
      if (bAll) {
        foreach (OMNM oRp in PRI_oRps) {
          oBuf.Append("          Answer : " + oRp.ToString() + "\n");
        }
      }
    }
  }
}

}
