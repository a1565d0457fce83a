/*
 * Shared test scaffolding: Net builds one verse holding a started feed engine, which serves
 * "quotes" through the example's QuotePage, and a started client engine, both on a device name
 * unique to that Net. Rec records every callback those engines make. Engine threads append to Rec
 * under its lock and pulse it, while test threads block in waitFor until a count is reached or the
 * time bound passes. Every engine made through Net.engine is kept, so Dispose can stop them all.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.ose;
using OseExample;

namespace OseTests {

// records every callback: watch types 1-5, RQ (answer) / RQ_TIMEOUT, CMD + n, TIMER
public class Rec : WatchCb, RqCb, CmdCb, OMTimerCallback {
  /// <summary>
  /// These codes sit above the watch callback types, so one list holds every kind of call; command
  /// n is stored as CMD + n, so command 1 becomes 21.
  /// </summary>
  public const int RQ = 10, RQ_TIMEOUT = 11, CMD = 20, TIMER = 30;
  /// <summary>
  /// Each entry pairs a code with its message. The message is null for commands, timers and request
  /// time-outs. The list is written only under the lock.
  /// </summary>
  public List<KeyValuePair<int, OMNM>> PRO_oCalls = new List<KeyValuePair<int, OMNM>>();

  public void notify(OMNM oNM, int iType, WatchInfo oWatch, object oContext) { add(iType, oNM); }
  /// <summary>
  /// A null answer means the request timed out, so it is filed under RQ_TIMEOUT instead of RQ.
  /// </summary>
  public void notify(OMRequest oRq, OMNM oNM, object oContext) { add(oNM == null ? RQ_TIMEOUT : RQ, oNM); }
  public void notify(int iCmd, object oContext) { add(CMD + iCmd, null); }
  public void OMcall(string sDeviceName, object oContext) { add(TIMER, null); }

  private void add(int iType, OMNM oNM) {
    lock (this) {
      PRO_oCalls.Add(new KeyValuePair<int, OMNM>(iType, oNM));
      // Wakes any waitFor blocked on this instance, so it rechecks its count at once rather than
      // after its 50 ms poll.
      Monitor.PulseAll(this);
    }
  }

  /// <summary>
  /// With sKey given, only entries whose field 1 equals the key are counted. The lock is
  /// re-entrant, so waitFor can call this while holding it.
  /// </summary>
  public int count(int iType, string sKey = null) {
    lock (this) {
      return PRO_oCalls.FindAll(c => c.Key == iType && (sKey == null || c.Value.OMgetDataString(1, 0) == sKey)).Count;
    }
  }

  // bounded wait: true once count(iType, sKey) reaches iAtLeast
  public bool waitFor(int iType, int iAtLeast, string sKey = null, int iMs = 5000) {
    DateTime oEnd = DateTime.Now.AddMilliseconds(iMs);
    lock (this) {
      while (count(iType, sKey) < iAtLeast && DateTime.Now < oEnd) {
        // Wait releases the lock so add can run, and the 50 ms cap rechecks the deadline even when
        // no pulse comes.
        Monitor.Wait(this, 50);
      }
      // Counts once more, so the caller learns whether the loop ended on success or on the
      // deadline.
      return count(iType, sKey) >= iAtLeast;
    }
  }

  public OMNM last(int iType, string sKey = null) {
    lock (this) {
      // When nothing matches, FindLast returns a default pair whose Value is null, so the caller
      // gets null.
      return PRO_oCalls.FindLast(c => c.Key == iType && (sKey == null || c.Value.OMgetDataString(1, 0) == sKey)).Value;
    }
  }
}

// a verse with a feed serving "quotes" (the example's QuotePage) and a client, on a device of their own
public class Net : IDisposable {
  public OMNEVerse PRO_oVerse = OMNEVerseGenerator.create("test");
  public string PRO_sDevice = "dev_" + Guid.NewGuid();
  public OmneStreamEngine PRO_oFeed, PRO_oClient;
  public Rec PRO_oRec = new Rec();
  public RqInfo PRO_oQuotes;
  public List<OmneStreamEngine> PRO_oEngines = new List<OmneStreamEngine>();

  public Net() {
    PRO_oFeed = engine("feed");
    // The package is added before registerSrvc names QuotePage from it.
    PRO_oFeed.getEnc().OMaddPackage("OseExample");
    PRO_oFeed.registerSrvc("quotes", "QuotePage", 1);
    PRO_oFeed.start();
    PRO_oClient = engine("client");
    PRO_oClient.start();
    // Request info keyed on field 1 for the quotes service; every watch made by watch() is built
    // on it.
    PRO_oQuotes = PRO_oClient.addRqInfo(new int[] { 1 }, "quotes");
  }

  public OmneStreamEngine engine(string sName) {
    OmneStreamEngine oEngine = new OmneStreamEngine(PRO_oVerse, sName, PRO_sDevice);
    PRO_oEngines.Add(oEngine);
    return oEngine;
  }

  public WatchInfo watch(string sKey, int iType, bool bFlash = false) {
    // The key is also passed as the callback context.
    return PRO_oClient.addWatch(PRO_oQuotes, new string[] { sKey }, iType, PRO_oRec, sKey, bFlash, true);
  }

  public void publish(string sKey, string sPrice, int iField = 2) {
    OMNM oNm = new OMNM();
    oNm.OMaddData(1, sKey);
    // Field 2 holds the price by default; tests pass 3 to set the field that selectors look at.
    oNm.OMaddData(iField, sPrice);
    PRO_oFeed.sendMsg(oNm);
  }

  public static OMNM rq(string sName) {
    OMNM oNm = new OMNM();
    // Field 0 holds the service name; callers add key fields after it.
    oNm.OMaddData(0, sName);
    return oNm;
  }

  // bounded wait for a condition
  public static bool until(Func<bool> oCond) {
    // Fixed 5 s bound, polled every 20 ms; the final check decides the result.
    DateTime oEnd = DateTime.Now.AddSeconds(5);
    while (!oCond() && DateTime.Now < oEnd) {
      Thread.Sleep(20);
    }
    return oCond();
  }

  public string page(string sLine) {
    return AdminConsole.run(PRO_oVerse, sLine);
  }

  public void Dispose() {
    // Stops every engine made through engine(), including those a test adds. An OMException, such
    // as the one a second stop raises, is swallowed so the remaining engines still stop.
    foreach (OmneStreamEngine oEngine in PRO_oEngines) {
      try {
        oEngine.stop();
      } catch (OMException) {
      }
    }
  }
}

}
