/*
 * Receives stream traffic for an OmneStreamEngine, which must arrive as the context object.
 * OMhandleResponse routes a response by its request key to a watch request, to another pending
 * request, or treats it as orphaned and sends aborts for any resume requests it carries.
 * OMhandleElse handles other messages: it advances the engine sequence number, stamps watches of
 * matching filters with it and notifies matching watches. Both paths share the engine's request
 * maps, locked subscription tables and callout table, which holds timeouts and flash timers.
 */
using System;
using com.prideren.omne.om;
using com.prideren.omne.omnechannel;

namespace com.prideren.omne.ose {
public class ose_stream_callback : OmneChannelRqRpCB {
  public ose_stream_callback () {}

  public override void OMhandleResponse (string sDeviceName, string sResponse, OMNM oReadNM, object oContext) {
    OmneStreamEngine engine = (OmneStreamEngine) oContext;
    OMRequest rq = null;
    OMRequest subrq = null;
    {
      // The last occurrence of field 32760 is the request key; a response without one is dropped.
      int iKeyCnt = oReadNM.OMgetFieldCount (32760);
      if (iKeyCnt <= 0) { return; }
      string req_key = oReadNM.OMgetDataString (32760, iKeyCnt-1);
      // A stopped or cleaned engine drops the response before any map lookup.
      if (engine.stopped () || engine.cleaned ()) { return; }
      rq = (OMRequest) engine.PRO_oWatchRqs [req_key];
      // The other-request map is consulted only when no watch request has this key, so at most one
      // of rq and subrq is set.
      if (rq == null) { subrq = (OMRequest) engine.PRO_oOtherRqs [req_key]; }
    }

    // Field 24006 says how the payload is carried: "mnm" means field 24005 holds a nested message
    // whose entries are handled one by one, "intrinsic" or no type means the outer message is the
    // payload, and any other value is traced and dropped.
    string sBlockType = oReadNM.OMgetDataString (24006, 0);
    bool bInMnm = false;
    OMNM oBlockNm = null;
    if (sBlockType != null) {
      if (sBlockType.CompareTo ("mnm") == 0) {
        {
          int iCnt = oReadNM.OMgetFieldCount (24005);
          if (iCnt > 0) {
            {
              OMField oField = oReadNM.OMgetData (24005, 0);
              OMByteBuffer oBuffer = oField.OMgetData ();
              oBlockNm = new OMNM (oBuffer);
              bInMnm = true;
            }
          }
          else {
            engine.trace (20, "no mnm block");
            return;
          }
        }
      }
      else if (sBlockType.CompareTo ("intrinsic") != 0) {
        engine.trace (20, "unknown block type " + sBlockType);
        return;
      }
    }

    if (rq != null) {
      // Nested entries are fed in only after the outer message is accepted, each first receiving
      // the outer routing fields.
      if (rq.OMconsume (oReadNM)) {
        if (bInMnm) {
          bool bMore = oBlockNm.OMfirst ();
          while (bMore) {
            addRspFlds (oReadNM, oBlockNm);
            rq.OMconsume (oBlockNm);
            bMore = oBlockNm.OMnext ();
          }
        }

        // On completion the watch gets the outer message as its image; if that notification
        // deleted the watch, handling ends here.
        if (rq.OMisDone ()) {
          WatchInfo watch = (WatchInfo) rq.OMgetContext ();
          watch.notifyImage (oReadNM);
          if (watch.PRO_bDeleted) { return; }
          // A timed-out watch removes its callout entry: error 11 ends handling, error 7 is
          // tolerated, and any other error propagates.
          if (watch.PRO_bTimeOut) {
            try {
              engine.PRO_oCallOut.OMdelete (watch.PRO_oRequest);
            }
            catch (OMException e) {
              int iError = e.OMgetLastError ();
              if (iError == 11) { return; }
              if (iError != 7) {
                throw e;
              }
            }
          }

          if (watch.PRO_bNotifyFlash) {
            handleFlash (engine, oReadNM, watch);
          }
        }
      }
    }
    else if (subrq != null) {
      // A suspended request is unsuspended before its new response is processed.
      if (subrq.OMisSuspended ()) {
        engine.unsuspendRq (subrq);
      }

      if (bInMnm) {
        bool bMore = oBlockNm.OMfirst ();
        while (bMore) {
          addRspFlds (oReadNM, oBlockNm);
          procRq (engine, subrq, oBlockNm);
          bMore = oBlockNm.OMnext ();
        }
      }
      else {
        procRq (engine, subrq, oReadNM);
      }
    }
    else {
      // No known request owns this key, so every entry carrying a resume request gets an abort
      // sent back.
      if (bInMnm) {
        bool bMore = oBlockNm.OMfirst ();
        while (bMore) {
          addRspFlds (oReadNM, oBlockNm);
          if (hasResumeRq (engine, oBlockNm)) {
            sendAbort (engine, oBlockNm);
          }

          bMore = oBlockNm.OMnext ();
        }
      }
      else {
        if (hasResumeRq (engine, oReadNM)) {
          sendAbort (engine, oReadNM);
        }
      }
    }
  }

  /// <summary>
  /// Every message reaching this point increments PRO_lSeqNum before matching, so all watches
  /// stamped or notified for one message see the same number.
  /// </summary>
  public override void OMhandleElse (string sDeviceName, OMNM oReadNM, object oContext) {
    OmneStreamEngine engine = (OmneStreamEngine) oContext;
    if (engine.stopped () || engine.cleaned ()) {
      return;
    }
    engine.PRO_lSeqNum++;

    if (engine.PRO_oFilters.Count > 0) {
      System.Collections.IList oFilterLists;
      // Matching runs under the subscription table's lock, but the returned lists are walked
      // outside it.
      lock (engine.PRO_oFilterSubs) {
        oFilterLists = engine.PRO_oFilterSubs.OMmatch (oReadNM);
      }
      for (int i=0, size=oFilterLists.Count; i<size; i++) {
        System.Collections.IList oList = (System.Collections.IList) oFilterLists [i];
        for (int j=0, size2=oList.Count; j<size2; j++) {
          FilterInfo filter = (FilterInfo) oList [j];
          filter.PRO_lMatches++;
          System.Collections.IList oWatches = filter.PRO_oWatchList;
          for (int k=0, size3=oWatches.Count; k<size3; k++) {
            WatchInfo watch = (WatchInfo) oWatches [k];
            watch.PRO_lLastProcSeqNum = engine.PRO_lSeqNum;
          }
        }
      }
    }

    {
      System.Collections.IList oWatchLists;
      lock (engine.PRO_oSubs) {
        oWatchLists = engine.PRO_oSubs.OMmatch (oReadNM);
      }
      for (int i=0; i<oWatchLists.Count; i++) {
        System.Collections.IList oList = (System.Collections.IList) oWatchLists [i];
        // Each match list is copied to an array first, so notifications walk the entries present
        // at copy time.
        WatchInfo[] oFlist = new WatchInfo [oList.Count];
        oList.CopyTo (oFlist, 0);
        for (int j=0; j<oFlist.Length; j++) {
          notifyWatch (engine, oFlist [j], oReadNM);
        }
      }
    }
  }

  /// <summary>
  /// The watch gets the message with the current sequence number; if that call deleted it, flash
  /// handling is skipped.
  /// </summary>
  protected void notifyWatch (OmneStreamEngine oVE, WatchInfo oWatch, OMNM oReadNM) {
    oWatch.notifyAsync (oReadNM, oVE.PRO_lSeqNum);
    if (oWatch.PRO_bDeleted) { return; }
    if (oWatch.PRO_bNotifyFlash) {
      handleFlash (oVE, oReadNM, oWatch);
    }
  }

  /// <summary>
  /// Acts only when the watch is not already in flash state: it signals flash-on, and unless that
  /// deleted the watch, schedules its flasher in the callout table for the flash interval and
  /// stamps PRO_lLastMsg with the current time in milliseconds.
  /// </summary>
  protected virtual void handleFlash (OmneStreamEngine oVE, OMNM oReadNM, WatchInfo oWatch) {
    if (!oWatch.PRO_bFlashState) {
      oWatch.notifyFlashOn (oReadNM);
      if (!oWatch.PRO_bDeleted) {
        oVE.PRO_oCallOut.OMinsert (oWatch.PRO_oFlasher, oWatch,false,
                                   oWatch.PRO_lFlashInterval);
        oWatch.PRO_lLastMsg = (System.DateTime.Now.Ticks - System.DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
      }
    }
  }

  /// <summary>
  /// The resume message is sent only when both the request and the engine allow auto resumption and
  /// connection status is 1. If auto resumption is allowed but status differs, the request is
  /// neither sent nor stored. Otherwise it is parked in PRO_oResumableRqs under its suspend key,
  /// replacing any entry with that key.
  /// </summary>
  protected virtual void handleResumption (OmneStreamEngine oOse, OMRequest oRq) {
    OMNM oNm = null;
    if (oRq.OMisAutoResuming () && oOse.PRO_bAutoResume) {
      if (oOse.getConnectionStatus () == 1) {
        if (oOse.shouldTrace (20)) {
          oOse.trace (20, "resuming : " + oRq);
        }

        if ((oNm = oRq.OMgetResumeRq ()) != null) {
          oOse.sendMsg (oNm);
        }
      }
    }
    else {
      if (oOse.shouldTrace (20)) {
        oOse.trace (20, "will resume later : " + oRq);
      }

      oOse.PRO_oResumableRqs [oRq.OMgetSuspKey ()] = oRq;
    }
  }

  /// <summary>
  /// Copies five outer-response fields, including the request key 32760, into a nested entry before
  /// it is consumed or checked.
  /// </summary>
  protected void addRspFlds (OMNM oFromNm, OMNM oToNm) {
    oFromNm.OMcopyField (oToNm, 32767);
    oFromNm.OMcopyField (oToNm, 32765);
    oFromNm.OMcopyField (oToNm, 32761);
    oFromNm.OMcopyField (oToNm, 32760);
    oFromNm.OMcopyField (oToNm, 32747);
  }

  /// <summary>
  /// For an accepted message, a suspended request that does not pass auto-resumption through goes
  /// to handleResumption and skips the callback. Otherwise the callback fires when the request is
  /// done or not storing responses, its exceptions are ignored, and any timeout entry is then
  /// removed, tolerating error 7.
  /// </summary>
  protected virtual void procRq (OmneStreamEngine oSe, OMRequest oRq, OMNM oNm) {
    if (oRq.OMconsume (oNm)) {
      if (oRq.OMisSuspended () && !oRq.OMpassThruAutoRes ()) {
        handleResumption (oSe, oRq);
        return;
      }

      if (oRq.OMisDone () || !oRq.OMstoringRpMsgs ()) {
        RqCb oCb = (RqCb) oRq.OMgetCbObj ();
        try {
          oCb.notify (oRq, oNm, oRq.OMgetContext ());
        }
        catch (Exception) {}

        if (oRq.OMgetTimeOut () > 0) {
          try {
            oSe.PRO_oCallOut.OMdelete (oRq);
          }
          catch (OMException e) {
            if (e.OMgetLastError () != 7) { throw e; }
          }
        }
      }
    }
  }

  protected virtual bool hasResumeRq (OmneStreamEngine oOse, OMNM oNm) {
    if (OMRequest.OMhasResumeRq (oNm)) {
      oOse.trace (20, "has orphaned resume rq : " + oNm);
      return true;
    }
    return false;
  }

  /// <summary>
  /// With connection status other than 1, no abort is sent and the orphan is dropped.
  /// </summary>
  protected virtual void sendAbort (OmneStreamEngine oOse, OMNM oNm) {
    if (oOse.getConnectionStatus () == 1) {
      if (oOse.shouldTrace (20)) {
        oOse.trace (20, "sending abort for orphaned rq : " + oNm);
      }

      oOse.sendMsg (OMRequest.OMgetAbortRq (oNm));
    }
  }
}
}
