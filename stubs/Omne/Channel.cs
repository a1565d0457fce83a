// Part of the OMNE stand-in (stubs/Omne): the OMNE channel, its generator and callback base class.
// A channel attaches to the router of its device (OmneRouter, in this process), takes its input
// through a queue drained by its own thread, runs the pages of its encyclopaedia and answers
// requests with what they wrote, hands answers and anything else to its service callback, and
// runs its timers and events.
using System;
using System.Collections.Generic;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;

namespace com.prideren.omne.omnechannel {

public interface OMConnectionListener {
}

public interface HeartbeatListener {
}

public abstract class OmneChannelRqRpCB {
  public abstract void OMhandleResponse(string sDeviceName, string sResponse, OMNM oReadNM, object oContext);
  public abstract void OMhandleElse(string sDeviceName, OMNM oReadNM, object oContext);
}

// static settings, kept per thread, used by the next createOmneChannel
public class OmneChannelGenerator {
  [ThreadStatic] private static bool PRI_bSecure, PRI_bQueued;
  [ThreadStatic] private static OMNEVerse PRI_oVerse;
  [ThreadStatic] private static object PRI_oContext;
  [ThreadStatic] private static string PRI_sServiceCB, PRI_sFinishOpenCB, PRI_sStartCloseCB, PRI_sProxyAddr, PRI_sCertFile, PRI_sCertName;
  [ThreadStatic] private static int PRI_iFlowControl, PRI_iEncoding;
  [ThreadStatic] private static long PRI_lQueueThreshold;

  public static void setSecure(bool bSecure) { PRI_bSecure = bSecure; }
  public static void setOmneVerse(OMNEVerse oVerse) { PRI_oVerse = oVerse; }
  public static void setContext(object oContext) { PRI_oContext = oContext; }
  public static void setQueued(bool bQueued) { PRI_bQueued = bQueued; }
  public static void setServiceCB(string sName) { PRI_sServiceCB = sName; }
  public static void setFinishOpenCB(string sName) { PRI_sFinishOpenCB = sName; }
  public static void setStartCloseCB(string sName) { PRI_sStartCloseCB = sName; }
  public static void setProxyAddr(string sAddr) { PRI_sProxyAddr = sAddr; }
  public static void setFlowControl(int iType) { PRI_iFlowControl = iType; }
  public static void setQueueThreshold(long lThreshold) { PRI_lQueueThreshold = lThreshold; }
  public static void setEncoding(int iEncoding) { PRI_iEncoding = iEncoding; }
  public static void setCertFile(string sFile) { PRI_sCertFile = sFile; }
  public static void setCertName(string sName) { PRI_sCertName = sName; }

  public static OmneChannel createOmneChannel(string sName, string sDevice) {
    OmneChannel oChannel;
    lock (PRI_oVerse.PRO_oChannels) {
      if (PRI_oVerse.PRO_oChannels.ContainsKey(sName)) {
        throw OMErrors.OMcreate(8, typeof(OmneChannelGenerator), "createOmneChannel");
      }
      oChannel = new OmneChannel(sName, sDevice, PRI_oVerse, PRI_oContext, PRI_bQueued);
      oChannel.PRO_bSecure = PRI_bSecure;
      oChannel.PRO_sServiceCB = PRI_sServiceCB;
      oChannel.PRO_sFinishOpenCB = PRI_sFinishOpenCB;
      oChannel.PRO_sStartCloseCB = PRI_sStartCloseCB;
      oChannel.PRO_sProxyAddr = PRI_sProxyAddr;
      oChannel.PRO_iFlowControl = PRI_iFlowControl;
      oChannel.PRO_lQueueThreshold = PRI_lQueueThreshold;
      oChannel.PRO_iEncoding = PRI_iEncoding;
      oChannel.PRO_sCertFile = PRI_sCertFile;
      oChannel.PRO_sCertName = PRI_sCertName;
      PRI_oVerse.PRO_oChannels[sName] = oChannel;
    }
    return oChannel;
  }
}

public class OmneChannel {
  private class Work {
    public bool bInput;
    public Action oRun;
  }

  private class Tmr {
    public OMTimerCallback oCb;
    public long lFreq;
    public object oContext;
    public Timer oTimer;
  }

  protected internal string PRO_sName, PRO_sDevice, PRO_sEnc;
  protected internal OMNEVerse PRO_oVerse;
  protected internal object PRO_oContext;
  protected internal bool PRO_bQueued, PRO_bSecure, PRO_bCleaned;
  protected internal string PRO_sServiceCB, PRO_sFinishOpenCB, PRO_sStartCloseCB, PRO_sProxyAddr, PRO_sCertFile, PRO_sCertName;
  protected internal int PRO_iFlowControl, PRO_iEncoding;
  protected internal long PRO_lQueueThreshold, PRO_lHeartbeat;
  protected internal int PRO_iStatus; // 0 new, 1 open, 2 closed
  protected internal List<string> PRO_oDevices = new List<string>();
  protected internal List<string> PRO_oAdminPages = new List<string>();
  protected internal HeartbeatListener PRO_oHeartbeatListener;
  protected internal OMConnectionListener PRO_oConnListener;
  private LinkedList<Work> PRI_oQueue = new LinkedList<Work>();
  private Dictionary<string, Tmr> PRI_oTimers = new Dictionary<string, Tmr>();
  private Dictionary<string, Timer> PRI_oEvents = new Dictionary<string, Timer>();
  private OmneChannelRqRpCB PRI_oServiceCb;

  protected internal OmneChannel(string sName, string sDevice, OMNEVerse oVerse, object oContext, bool bQueued) {
    PRO_sName = sName;
    PRO_sDevice = sDevice;
    PRO_oVerse = oVerse;
    PRO_oContext = oContext;
    PRO_bQueued = bQueued;
    Thread oThread = new Thread(run);
    oThread.IsBackground = true;
    oThread.Name = "OmneChannel " + sName;
    oThread.Start();
  }

  public void openChannel() {
    lock (this) {
      if (PRO_bCleaned) {
        throw OMErrors.OMcreate(11, this, "openChannel");
      }
      if (PRO_iStatus == 1) {
        throw OMErrors.OMcreate(8, this, "openChannel");
      }
      OmneRouter.OMget(PRO_sDevice).attach(this);
      foreach (string sDevice in PRO_oDevices) {
        OmneRouter.OMget(sDevice).attach(this);
      }
      PRO_iStatus = 1;
    }
    runCallback(PRO_sFinishOpenCB);
  }

  public void clean() {
    lock (this) {
      if (PRO_bCleaned) {
        throw OMErrors.OMcreate(8, this, "clean");
      }
      PRO_bCleaned = true;
    }
    try {
      runCallback(PRO_sStartCloseCB);
    } catch (Exception e) {
      OMMisc.OMtrace("OmneChannel " + PRO_sName + ": start-close callback: " + e.Message);
    }
    lock (this) {
      OmneRouter.OMget(PRO_sDevice).leave(this);
      foreach (string sDevice in PRO_oDevices) {
        OmneRouter.OMget(sDevice).leave(this);
      }
      PRO_iStatus = 2;
      foreach (string sTimer in new List<string>(PRI_oTimers.Keys)) {
        removeTimer(sTimer);
      }
      foreach (Timer oEvent in PRI_oEvents.Values) {
        oEvent.Dispose();
      }
      PRI_oEvents.Clear();
    }
    lock (PRI_oQueue) {
      PRI_oQueue.Clear();
      Monitor.PulseAll(PRI_oQueue);
    }
    lock (PRO_oVerse.PRO_oChannels) {
      PRO_oVerse.PRO_oChannels.Remove(PRO_sName);
    }
  }

  public int getStatus() {
    return PRO_iStatus;
  }

  public void setEnc(string sEnc) {
    PRO_sEnc = sEnc;
  }

  public void sendMsg(OMNM oNm) {
    checkOpen("sendMsg");
    OmneRouter.OMget(PRO_sDevice).route(this, oNm.OMcopy());
  }

  public void sendRawMsg(OMMessage oMsg) {
    checkOpen("sendRawMsg");
    foreach (OMNM oNm in oMsg.OMgetNMs()) {
      OmneRouter.OMget(PRO_sDevice).route(this, oNm);
    }
  }

  public void sendSelf(OMMessage oMsg) {
    checkOpen("sendSelf");
    foreach (OMNM oNm in oMsg.OMgetNMs()) {
      OMreceive(oNm);
    }
  }

  public void dropQueue() {
    lock (PRI_oQueue) {
      for (LinkedListNode<Work> oNode = PRI_oQueue.First; oNode != null; ) {
        LinkedListNode<Work> oNext = oNode.Next;
        if (oNode.Value.bInput) {
          PRI_oQueue.Remove(oNode);
        }
        oNode = oNext;
      }
    }
  }

  // timers: cb.OMcall(device, context) on the channel's thread every lFreq ms while started
  public string addTimer(OMTimerCallback oCb, long lFreq, object oContext) {
    lock (this) {
      string sId = "timer_" + OMMisc.OMnextSeqNum();
      PRI_oTimers[sId] = new Tmr { oCb = oCb, lFreq = lFreq, oContext = oContext };
      return sId;
    }
  }

  public void startTimer(string sTimer) {
    lock (this) {
      Tmr oTmr = getTimer(sTimer, "startTimer");
      if (oTmr.oTimer == null) {
        oTmr.oTimer = new Timer(o => enqueue(false, () => oTmr.oCb.OMcall(PRO_sDevice, oTmr.oContext)), null, oTmr.lFreq, oTmr.lFreq);
      }
    }
  }

  public void stopTimer(string sTimer) {
    lock (this) {
      Tmr oTmr = getTimer(sTimer, "stopTimer");
      if (oTmr.oTimer != null) {
        oTmr.oTimer.Dispose();
        oTmr.oTimer = null;
      }
    }
  }

  public void setTimerFreq(string sTimer, long lFreq) {
    lock (this) {
      Tmr oTmr = getTimer(sTimer, "setTimerFreq");
      oTmr.lFreq = lFreq;
      if (oTmr.oTimer != null) {
        oTmr.oTimer.Change(lFreq, lFreq);
      }
    }
  }

  public void removeTimer(string sTimer) {
    lock (this) {
      stopTimer(sTimer);
      PRI_oTimers.Remove(sTimer);
    }
  }

  public string postEvent(OMTimerCallback oCb, long lDelay, object oContext) {
    return postEvent(oCb, lDelay, false, oContext);
  }

  // once after lDelay ms: on the channel's thread, or bAsync on a pool thread
  public string postEvent(OMTimerCallback oCb, long lDelay, bool bAsync, object oContext) {
    lock (this) {
      string sId = "event_" + OMMisc.OMnextSeqNum();
      PRI_oEvents[sId] = new Timer(o => {
        lock (this) {
          if (!PRI_oEvents.Remove(sId)) {
            return; // cancelled
          }
        }
        if (bAsync) {
          oCb.OMcall(PRO_sDevice, oContext);
        } else {
          enqueue(false, () => oCb.OMcall(PRO_sDevice, oContext));
        }
      }, null, lDelay, Timeout.Infinite);
      return sId;
    }
  }

  public void cancelEvent(string sEvent) {
    lock (this) {
      Timer oEvent;
      if (!PRI_oEvents.TryGetValue(sEvent, out oEvent)) {
        throw OMErrors.OMcreate(7, this, "cancelEvent");
      }
      PRI_oEvents.Remove(sEvent);
      oEvent.Dispose();
    }
  }

  // settings, kept and shown by ToString
  public void setCertName(string sName) { PRO_sCertName = sName; }
  public string getCertName() { return PRO_sCertName; }
  public void setConnectionListener(OMConnectionListener oListener) { PRO_oConnListener = oListener; }
  public void setHeartbeatListener(HeartbeatListener oListener) { PRO_oHeartbeatListener = oListener; }
  public void enableHeartbeat(long lInterval) { PRO_lHeartbeat = lInterval; }
  public void disableHeartbeat() { PRO_lHeartbeat = 0; }

  public void addAdminPage(string sPage) {
    lock (this) {
      if (PRO_oAdminPages.Contains(sPage)) {
        throw OMErrors.OMcreate(8, this, "addAdminPage");
      }
      PRO_oAdminPages.Add(sPage);
    }
  }

  public void replaceAdminPage(string sOrigPage, string sNewPage) {
    lock (this) {
      int iAt = PRO_oAdminPages.IndexOf(sOrigPage);
      if (iAt < 0) {
        throw OMErrors.OMcreate(7, this, "replaceAdminPage");
      }
      PRO_oAdminPages[iAt] = sNewPage;
    }
  }

  public void addDevice(string sDevice) {
    lock (this) {
      if (sDevice == PRO_sDevice || PRO_oDevices.Contains(sDevice)) {
        throw OMErrors.OMcreate(8, this, "addDevice");
      }
      PRO_oDevices.Add(sDevice);
      if (PRO_iStatus == 1) {
        OmneRouter.OMget(sDevice).attach(this);
      }
    }
  }

  public void removeDevice(string sDevice) {
    lock (this) {
      if (!PRO_oDevices.Remove(sDevice)) {
        throw OMErrors.OMcreate(7, this, "removeDevice");
      }
      OmneRouter.OMget(sDevice).leave(this);
    }
  }

  public override string ToString() {
    string sStatus = PRO_iStatus == 1 ? "open" : PRO_iStatus == 2 ? "closed" : "not opened";
    return "OmneChannel[" + PRO_sName + "] device " + PRO_sDevice
      + (PRO_oDevices.Count > 0 ? " (added: " + string.Join(", ", PRO_oDevices) + ")" : "")
      + " <" + sStatus + ">, cert name " + (PRO_sCertName ?? "none")
      + ", admin pages [" + string.Join(", ", PRO_oAdminPages) + "]"
      + ", heartbeat " + (PRO_lHeartbeat > 0 ? PRO_lHeartbeat + " ms" : "off")
      + ", connection listener " + (PRO_oConnListener != null ? "set" : "none");
  }

  // input from the router, or from sendSelf
  protected internal void OMreceive(OMNM oNm) {
    if (PRO_iStatus != 1) {
      return;
    }
    if (PRO_bQueued) {
      enqueue(true, () => process(oNm));
    } else {
      process(oNm);
    }
  }

  private void process(OMNM oNm) {
    if (PRI_oServiceCb == null && PRO_sServiceCB != null) {
      PRI_oServiceCb = (OmneChannelRqRpCB)PRO_oVerse.OMgetCallbackEnc("callbacks_encyclopaedia").OMlookUp(PRO_sServiceCB);
    }
    OmneChannelRqRpCB oCb = PRI_oServiceCb;
    if (oNm.OMgetFieldCount(32767) > 0) {
      if (oCb != null) {
        oCb.OMhandleResponse(PRO_sDevice, oNm.OMgetDataString(32761, 0), oNm, PRO_oContext);
      }
      return;
    }
    string sName = oNm.OMgetDataString(0, 0);
    OMEnc oEnc = PRO_sEnc == null ? null : PRO_oVerse.OMgetEnc(PRO_sEnc);
    if (sName != null && oEnc != null && oEnc.OMhasPageRef(sName)) {
      runPage(oEnc, sName, oNm);
    } else if (oCb != null) {
      oCb.OMhandleElse(PRO_sDevice, oNm, PRO_oContext);
    }
  }

  // runs the page; a request (32760) is answered with what it wrote
  private void runPage(OMEnc oEnc, string sName, OMNM oNm) {
    OMMessage oOut = new OMMessage();
    string sStatus = "0";
    try {
      ((OMPage)oEnc.OMlookUp(sName)).OMrunPage(PRO_oVerse, PRO_sDevice, oNm, oOut, "en");
    } catch (OMException e) {
      sStatus = Convert.ToString(e.OMgetLastError());
    }
    if (oNm.OMgetFieldCount(32760) == 0) {
      return;
    }
    List<OMNM> oNms = oOut.OMgetNMs();
    OMNM oAnswer = oNms.Count == 1 ? oNms[0] : new OMNM();
    if (oNms.Count > 1) {
      oAnswer.OMaddData(24006, "mnm");
      oAnswer.OMaddData(new OMField(24005, oOut.OMgetBuf().OMgetBytes()));
    }
    oNm.OMcopyField(oAnswer, 32760);
    oAnswer.OMaddData(32767, sStatus);
    oAnswer.OMaddData(32765, "1");
    oAnswer.OMaddData(32761, sName);
    OmneRouter.OMget(PRO_sDevice).route(this, oAnswer);
  }

  private void runCallback(string sName) {
    if (sName != null) {
      ((OMStdOpenCloseCB)PRO_oVerse.OMgetCallbackEnc("callbacks_encyclopaedia").OMlookUp(sName)).OMcall(PRO_sDevice, PRO_oContext);
    }
  }

  private void checkOpen(string sMethod) {
    if (PRO_iStatus != 1) {
      throw OMErrors.OMcreate(11, this, sMethod);
    }
  }

  private Tmr getTimer(string sTimer, string sMethod) {
    Tmr oTmr;
    if (sTimer == null || !PRI_oTimers.TryGetValue(sTimer, out oTmr)) {
      throw OMErrors.OMcreate(7, this, sMethod);
    }
    return oTmr;
  }

  private void enqueue(bool bInput, Action oRun) {
    lock (PRI_oQueue) {
      if (!PRO_bCleaned) {
        PRI_oQueue.AddLast(new Work { bInput = bInput, oRun = oRun });
        Monitor.PulseAll(PRI_oQueue);
      }
    }
  }

  private void run() {
    while (true) {
      Work oWork;
      lock (PRI_oQueue) {
        while (PRI_oQueue.Count == 0 && !PRO_bCleaned) {
          Monitor.Wait(PRI_oQueue);
        }
        if (PRO_bCleaned) {
          return;
        }
        oWork = PRI_oQueue.First.Value;
        PRI_oQueue.RemoveFirst();
      }
      try {
        oWork.oRun();
      } catch (Exception e) {
        OMMisc.OMtrace("OmneChannel " + PRO_sName + ": " + e);
      }
    }
  }
}

}
