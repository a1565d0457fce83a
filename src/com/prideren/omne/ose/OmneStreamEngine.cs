/*
 * Runs a stream engine over an OmneChannel and an OMNEVerse: it sends one-off requests, keeps
 * keyed watches with optional images, timeouts, flashing and polling, registers services and
 * hot-spare groups, and forwards timers and events. Every constructor funnels into
 * initOmneStreamEngine, and any failure there goes through uninit, which runs Finalizer and
 * rethrows. Watch, request and registration state lives in lists and tables guarded by lock(this),
 * while the lifecycle flags use PRO_oStateLock. Outgoing messages go out only at connection status
 * 1; in watch and registration paths a send failing with code 11 keeps local state, other failures
 * roll it back.
 */
using System;
using System.Collections;
using System.Text;
using com.prideren.omne.om;
using com.prideren.omne.omnechannel;

namespace com.prideren.omne.ose {

/// <summary>
/// Methods that touch engine tables take lock(this); C# monitors are reentrant, so methods such as
/// removeAllWatches or addElseCounter can call other locked methods while already holding it.
/// </summary>
public class OmneStreamEngine : OMPrimal {

  public const string OMNESTREAMENGINE_VERSION = "18.8.0.0";
  public const int IMAGE_CB = 1;
  public const int UPDATE_CB = 2;
  public const int TIMEOUT_CB = 3;
  public const int FLASH_ON_CB = 4;
  public const int FLASH_OFF_CB = 5;
  /// <summary>
  /// Forwarding rules passed as iRule to registerSrvc and sent in the registration message;
  /// FORWARD_ALL is what the shorter overloads use.
  /// </summary>
  public const int FORWARD_ALL = 1;
  public const int FORWARD_ROUND_ROBIN = 2;
  public const int FORWARD_ALL_AND_CASCADE = 3;
  public const int ENABLE_QUIET_MODE = 1;
  public const int DISABLE_QUIET_MODE = 2;
  /// <summary>
  /// Starting value of PRO_lSeqNum, so getCurSeqNum returns -1 while nothing has assigned a
  /// sequence number.
  /// </summary>
  public const int INITIAL_SEQ_NUM = -1;
  /// <summary>
  /// Default poll timer period: PRO_lPollFreq starts at this value and initOmneStreamEngine passes
  /// it to addTimer when it creates the poll timer.
  /// </summary>
  public const long COMPACTION_FREQ = 100;
  protected internal const string PACKAGE_PREFIX = "com.prideren.omne";
  protected internal const string OSE_PREFIX = "com.prideren.omne.ose";
  protected internal const string DEFAULT_HELP = "No help specified.";
  /// <summary>
  /// Defaults read only by the short addWatch overload; setTimeOut and setFlashInterval change them
  /// and reject zero or negative values.
  /// </summary>
  protected internal long PRO_lTimeOut = 4000;
  protected internal long PRO_lFlashInterval = 2000;
  /// <summary>
  /// Copied into each watch the short addWatch overload creates, so enableTimeOut and
  /// disableTimeOut affect only watches created afterwards.
  /// </summary>
  protected internal bool PRO_bTimeOut = true;
  protected internal OmneChannel PRO_oChannel;
  protected internal OMNEVerse PRO_oVerse;
  protected internal OMCallOut PRO_oCallOut;
  protected internal OMSubscriptions PRO_oSubs;
  /// <summary>
  /// PRO_oSubs maps a key field array to the list of watches on exactly those keys; PRO_oFilterSubs
  /// is a separate table handed to every FilterInfo made by addFilter.
  /// </summary>
  protected internal OMSubscriptions PRO_oFilterSubs;
  protected internal OseEnc PRO_oEnc;
  protected internal TimeOutHandler PRO_oTimeOutHandler;
  protected internal RqTimeOutHandler PRO_oRqTimeOutHandler;
  protected internal FlashHandler PRO_oFlashHandler;
  /// <summary>
  /// The getters below return copies of these lists, so callers can iterate while the engine keeps
  /// changing them.
  /// </summary>
  protected internal IList PRO_oRqKeys;
  protected internal IList PRO_oWatches;
  protected internal IList PRO_oFilters;
  protected internal IDictionary PRO_oRegistrations;
  /// <summary>
  /// Both tables are keyed by OMgetId: PRO_oWatchRqs holds image requests owned by watches,
  /// PRO_oOtherRqs holds requests from addRq and addRqDontStore.
  /// </summary>
  protected internal IDictionary PRO_oWatchRqs;
  protected internal IDictionary PRO_oOtherRqs;
  protected internal string PRO_sDevice;
  protected internal string PRO_sName;
  /// <summary>
  /// Read and written only through the started, stopped and cleaned helpers, which take
  /// PRO_oStateLock rather than lock(this).
  /// </summary>
  protected internal bool PRO_bStarted;
  protected internal bool PRO_bStopped;
  /// <summary>
  /// True only when this engine created its own OMNEVerse from an admin string; stop and Finalizer
  /// shut the verse down only in that case.
  /// </summary>
  protected internal bool PRO_bOwn;
  protected internal bool PRO_bCleaned;
  protected internal object PRO_oCaller;
  protected internal long PRO_lWatchesAdded;
  protected internal long PRO_lWatchesRemoved;
  protected internal long PRO_lRequestsAdded;
  protected internal long PRO_lRequestsRemoved;
  protected internal long PRO_lFiltersAdded;
  protected internal long PRO_lFiltersRemoved;
  protected internal long PRO_lSvcsRegistered;
  protected internal long PRO_lSvcsUnregistered;
  /// <summary>
  /// Request names handed to every new WatchInfo; changing them with setUpdateRq or
  /// setUpdateCancelRq affects only watches created afterwards.
  /// </summary>
  protected internal string PRO_sUpdateRq = "subscribe";  
  protected internal string PRO_sUpdateCancelRq = "unsubscribe";
  protected internal bool PRO_bQuietMode;
  protected internal long PRO_lSeqNum = INITIAL_SEQ_NUM;

  protected internal CmdCb PRO_oCmdCb;
  /// <summary>
  /// Non-null while a hot-spare group is registered; registerHotSpare refuses a second group with
  /// error 9 and unregisterHotSpare refuses with error 8 when none is set.
  /// </summary>
  protected internal string PRO_sHotSpareGrp;
  /// <summary>
  /// Handle of the poll timer created in initOmneStreamEngine; setPolled starts it and setAsync
  /// stops it depending on PRO_iPolledWatchCount.
  /// </summary>
  protected internal string PRO_sPollTimer;
  protected internal long PRO_lPollFreq = COMPACTION_FREQ;
  protected internal OMTimerCallback PRO_oCompactCB;
  protected internal int PRO_iPolledWatchCount;
  /// <summary>
  /// Guards only the three lifecycle flags; ToString and the destructor read them through this lock
  /// and never take lock(this).
  /// </summary>
  protected internal object PRO_oStateLock = new object();
  protected internal IList PRO_oPolledWatches;
  protected internal IList PRO_oElseCounters;
  protected internal ElseCounterCb PRO_oCounterCB;
  /// <summary>
  /// Suspended requests keyed by suspension key; resumeSuspRq, abortSuspRq and unsuspendRq remove
  /// entries and getSuspRqs returns a copy of the values.
  /// </summary>
  protected internal IDictionary PRO_oResumableRqs;
  protected internal bool PRO_bAutoResume = true;
  /// <summary>
  /// Threshold for trace and shouldTrace: a message is written only when its level is at least this
  /// value.
  /// </summary>
  protected internal int PRO_iTraceLevel = 1000;
 
  /////////////////////////////////////////////
  // constructors
  /////////////////////////////////////////////

  public OmneStreamEngine( string sAdmin,
                           string sDevice
  ) {
    // Each constructor fills in defaults and delegates: here the channel name is ose_channel,
    // queueing is on, flow control type 2, encoding 1 and a zero memory threshold, which type 2
    // ignores.
    try {
      initOmneStreamEngine(
        sAdmin,
        "ose_channel",
        null,
        false,
        false,
        null,
        null,
        null,
        null,
        sDevice,
        true,
        2,
        1,
        0L); 
    } catch (Exception e) {
      // uninit runs Finalizer to undo partial setup and rethrows, so a failed construction never
      // hands back an engine object.
      uninit(e);
    }
  }
  
  /// <summary>
  /// Shares an existing verse instead of creating one; sAdmin is passed as null because
  /// initOmneStreamEngine rejects a verse combined with a non-empty admin string.
  /// </summary>
  public OmneStreamEngine( OMNEVerse oVerse,
                           string sDevice
  ) {
    try {
      initOmneStreamEngine(
        null,
        "ose_channel",
        oVerse,
        false,
        false,
        null,
        null,
        null,
        null,
        sDevice,
        true,
        2,
        1,
        0L); 
    } catch (Exception e) {
      uninit(e);
    }
  }
  
  public OmneStreamEngine( string sAdmin,
                           string  sName,
                           string sDevice
  ) {
    try {
      initOmneStreamEngine(
        sAdmin,
        sName,
        null,
        false,
        false,
        null,
        null,
        null,
        null,
        sDevice,
        true,
        2,
        1,
        0L); 
    } catch (Exception e) {
      uninit(e);
    }
  }
  
  public OmneStreamEngine( OMNEVerse oVerse,
                           string  sName,
                           string sDevice
  ) {
    try {
      initOmneStreamEngine(
        null,
        sName,
        oVerse,
        false,
        false,
        null,
        null, 
        null,
        null,
        sDevice,
        true,
        2,
        1,
        0L); 
    } catch (Exception e) {
      uninit(e);
    }
  }

  /// <summary>
  /// Certificate file and name stay null so their generator setters are skipped, and the proxy
  /// address is passed to the generator as null.
  /// </summary>
  public OmneStreamEngine( string sAdmin,                     
                           string  sName,
                           bool bSecure,
                           bool bSecureAdmin,                      
                           string sAdminSrvr,
                           string sDevice,
                           int iEncoding,
                           bool bQueued
  ) {
    try {
      initOmneStreamEngine(
        sAdmin,
        sName,
        null,
        bSecure,
        bSecureAdmin,
        sAdminSrvr,
        null,
        null,
        null,
        sDevice,
        bQueued,
        2,
        iEncoding,
        0L); 
    } catch (Exception e) {
      uninit(e);
    }
  }
  
  /// <summary>
  /// bSecureAdmin is fixed to false and sAdminSrvr to null because initOmneStreamEngine uses them
  /// only when it builds its own verse.
  /// </summary>
  public OmneStreamEngine( OMNEVerse oVerse,
                           string sName,
                           bool bSecure,
                           string sDevice,
                           int iEncoding,
                           bool bQueued
  ) {
    try {
      initOmneStreamEngine(
        null,
        sName,
        oVerse,
        bSecure,
        false,
        null,
        null,
        null,
        null,
        sDevice,
        bQueued,
        2,
        iEncoding,
        0L); 
    } catch (Exception e) {
      uninit(e);
    }
  }

 
  public OmneStreamEngine( string sAdmin,
                           string sName,
                           bool bSecure,
                           bool bSecureAdmin,                      
                           string sAdminSrvr,
                           string sCertFile,
                           string sCertName,
                           string sProxyAddr,
                           string sDevice,
                           int iEncoding,
                           bool bQueued
  ) {
    try {
      initOmneStreamEngine(
        sAdmin,
        sName,
        null,
        bSecure,
        bSecureAdmin,
        sAdminSrvr,
        sCertFile,
        sCertName,
        sProxyAddr,
        sDevice,
        bQueued,
        2,
        iEncoding,
        0L); 
    } catch (Exception e) {
      uninit(e);
    }
  }

 
  public OmneStreamEngine( OMNEVerse oVerse,
                           string sName,
                           bool bSecure,
                           bool bSecureAdmin,                        
                           string sAdminSrvr,
                           string sCertFile,
                           string sCertName,
                           string sProxyAddr,
                           string sDevice,
                           int iEncoding,
                           bool bQueued
  ) {
    try {
      initOmneStreamEngine(
        null,
        sName,
        oVerse,
        bSecure,
        bSecureAdmin,
        sAdminSrvr,
        sCertFile,
        sCertName,
        sProxyAddr,
        sDevice,
        bQueued,
        2,
        iEncoding,
        0L); 
    } catch (Exception e) {
      uninit(e);
    }
  }
  
  public OmneStreamEngine( OMNEVerse oVerse,
                           string sName,
                           bool bSecure,
                           string sCertFile,
                           string sCertName,
                           string sProxyAddr,
                           string sDevice,
                           int iEncoding,
                           bool bQueued
  ) {
    try {
      initOmneStreamEngine(
        null,
        sName,
        oVerse,
        bSecure,
        false,
        null,
        sCertFile,
        sCertName,
        sProxyAddr,
        sDevice,
        bQueued,
        2,
        iEncoding,
        0L); 
    } catch (Exception e) {
      uninit(e);
    }
  }



  /// <summary>
  /// Only the two longest overloads expose flow control: type 1 requires a positive lMemThreshold,
  /// type 2 ignores it, and any other type is rejected with OM_PROTOCOL.
  /// </summary>
  public OmneStreamEngine( string sAdmin,
                           string sName,
                           bool bSecure,
                           bool bSecureAdmin,                      
                           string sAdminSrvr,
                           string sCertFile,
                           string sCertName,
                           string sProxyAddr,
                           string sDevice,
                           bool bQueued,
                           int iFlowControlType,
                           int iEncoding,
                           long lMemThreshold
  ) {
    try {
      initOmneStreamEngine(
        sAdmin,
        sName,
        null,
        bSecure,
        bSecureAdmin,
        sAdminSrvr,
        sCertFile,
        sCertName,
        sProxyAddr,
        sDevice,
        bQueued,
        iFlowControlType,
        iEncoding,
        lMemThreshold); 
    } catch (Exception e) {
      uninit(e);
    }
  }


  public OmneStreamEngine( OMNEVerse oVerse,
                           string sName,
                           bool bSecure,
                           string sCertFile,
                           string sCertName,
                           string sProxyAddr,
                           string sDevice,
                           bool bQueued,
                           int iFlowControlType,
                           int iEncoding,
                           long lMemThreshold
  ) {
    try {
      initOmneStreamEngine(
        null,
        sName,
        oVerse,
        bSecure,
        false,
        null,
        sCertFile,
        sCertName,
        sProxyAddr,
        sDevice,
        bQueued,
        iFlowControlType,
        iEncoding,
        lMemThreshold); 
    } catch (Exception e) {
      uninit(e);
    }
  }

  /////////////////////////////////////////////
  // public functions
  /////////////////////////////////////////////
  
  public virtual void start() {
    // Start is one-shot: a stopped engine throws error 11 and an already started one throws error
    // 8, so a stopped engine cannot be started again.
    lock(this) {
      if (stopped()) {
        throw OMErrors.OMcreate(11, this, "start");
      } else if (started()) {
        throw OMErrors.OMcreate(8, this, "start");
      }
      
      // The started flag is set before the channel opens; stop, addDevice and removeDevice all
      // require it.
      setStarted(true);
      PRO_oChannel.openChannel();
    }
  }

  public virtual void stop() {
    lock(this) {
      // Calling stop before start, or a second time, throws error 8.
      if (stopped() || !started()) {
        throw OMErrors.OMcreate(8, this, "stop");
      }

      // Marking cleaned here makes later clean calls and the destructor skip Finalizer, because
      // stop performs its own teardown below.
      setStopped(true);
      setCleaned(true);
      PRO_oVerse.OMremoveObject(PRO_sName + ":OmneStreamEngine");
      PRO_oVerse.OMremoveEnc(PRO_sName + "_encyclopedia");
      // The call-out fetched with OMgetCallOut in initOmneStreamEngine is handed back to the verse
      // here, whereas Finalizer closes it with OMclose instead.
      PRO_oVerse.OMputCallOut(PRO_oCallOut);
    }
    // no need to lock this because OmneChannel has its own locking
    try {
      // Errors 8 and 11 from the channel clean are ignored; any other code propagates after the
      // engine is already marked stopped and removed from the verse.
      PRO_oChannel.clean();
    } catch (OMException e) {
      if (e.OMgetLastError() != 8
         && e.OMgetLastError() != 11) {
        throw e;
      }
    }

    // A verse passed in by the caller is left running; only a verse this engine created is shut
    // down.
    if (PRO_bOwn) {
      PRO_oVerse.OMshutdown();
    }
  }

  /// <summary>
  /// The first call sets cleaned and runs Finalizer, later calls return at once; any exception from
  /// Finalizer is replaced by error 1.
  /// </summary>
  public virtual void clean() {
    lock(this) {
      if (cleaned()) {
        return;
      }
      
      setCleaned(true);
      try {
        Finalizer();
      } catch (Exception) {
        throw OMErrors.OMcreate(1, this, "clean");
      }
    }
  }

  /// <summary>
  /// Each new filter is bound to the shared filter subscription table; PRO_lFiltersAdded only ever
  /// grows, and removals are counted separately.
  /// </summary>
  public FilterInfo addFilter() {
    FilterInfo oFinfo;
    lock(this) {
      oFinfo = new FilterInfo(PRO_oFilterSubs);
      PRO_oFilters.Add(oFinfo);
      PRO_lFiltersAdded++;
    }
    return oFinfo;
  }

  public void removeFilter(FilterInfo oFilter) {
    lock(this) {
      // Checks run in order: null gives error 11, an unknown filter error 7, and a filter still
      // used by any watch error 9, so watches must be removed or detached first.
      if (oFilter == null) {
        throw OMErrors.OMcreate(11, this, "removeFilter");
      }
      if (!PRO_oFilters.Contains(oFilter)) {
        throw OMErrors.OMcreate(7, this, "removeFilter");
      }
      if (oFilter.PRO_iAssocWatches > 0) {
        throw OMErrors.OMcreate(9, this, "removeFilter");
      }
      oFilter.delete();
      PRO_oFilters.Remove(oFilter);
      PRO_lFiltersRemoved++;
    }
  }

  /// <summary>
  /// No duplicate check is made, so the same key layout and name can be added twice; getWatchFinder
  /// by name then matches the earlier entry.
  /// </summary>
  public virtual RqInfo addRqInfo(
        int[] aiKeys, 
        string sRqName) {

    RqInfo oRqInfo;
    lock(this) {
      oRqInfo = new RqInfo(aiKeys, sRqName);
      PRO_oRqKeys.Add(oRqInfo);
    }
    return oRqInfo;
  }

  /// <summary>
  /// The send paths below compare this value with 1 before sending; it is read under lock(this).
  /// </summary>
  public virtual int getConnectionStatus() {
    int iRetVal;
    lock(this) {
      iRetVal = PRO_oChannel.getStatus();
    }
    return iRetVal;
  }

  /// <summary>
  /// The four public request methods differ only in timeout and in bStoreMsgs, which the DontStore
  /// variants pass as false; all go through configureRq under lock(this).
  /// </summary>
  public virtual OMRequest addRq(
        OMNM oRqMsg, 
        RqCb oNotify, 
        object oContext) {
    OMRequest oRq;
    lock(this) {
      oRq = configureRq(oRqMsg, oNotify, 0, true, oContext);
    }  
    return oRq;
  }
  
  public virtual OMRequest addRqDontStore(
        OMNM oRqMsg, 
        RqCb oNotify, 
        object oContext) {
    OMRequest oRq;
    lock(this) {
      oRq = configureRq(oRqMsg, oNotify, 0, false, oContext);
    }  
    return oRq;
  }

  public virtual OMRequest addRq(
        OMNM oRqMsg, 
        RqCb oNotify, 
        long lTimeOut, 
        object oContext) {
    OMRequest oRq;
    lock(this) {
      oRq = configureRq(oRqMsg, oNotify, lTimeOut, true, oContext);
    }  
    return oRq;
  }

  public virtual OMRequest addRqDontStore(
        OMNM oRqMsg, 
        RqCb oNotify, 
        long lTimeOut, 
        object oContext) {
    OMRequest oRq;
    lock(this) {
      oRq = configureRq(oRqMsg, oNotify, lTimeOut, false, oContext);
    }  
    return oRq;
  }

  /// <summary>
  /// OMsetTimeOut(0) clears the timeout first; error 7 from OMdelete is tolerated because
  /// configureRq never puts a request with a zero timeout in the call-out.
  /// </summary>
  public virtual void removeRq(OMRequest oRq) {
    lock(this) {
      if (oRq == null) {
        throw OMErrors.OMcreate(11, this, "removeRq");
      }
      oRq.OMsetTimeOut(0);
      PRO_oOtherRqs.Remove(oRq.OMgetId());
      try {
        PRO_oCallOut.OMdelete(oRq);
      } catch (OMException e) {
        if (e.OMgetLastError() != 7) {
          throw e;
        }
      }
      PRO_lRequestsRemoved++;
    }  
  }

  public virtual void registerSrvc(
        string sSrvc) {

    // The shorter overloads default the page to the service name, the help text to DEFAULT_HELP
    // and, where not given, the rule to FORWARD_ALL.
    registerSrvc(
      sSrvc,
      sSrvc,
      OmneStreamEngine.DEFAULT_HELP,
      FORWARD_ALL);

  }

  public virtual void registerSrvc(
        string sSrvc, 
        int iRule) {

    registerSrvc(
      sSrvc,
      sSrvc,
      OmneStreamEngine.DEFAULT_HELP,
      iRule);
  }

  public virtual void registerSrvc(
        string sSrvc, 
        string sPage,
        int iRule) {

    registerSrvc(
      sSrvc,
      sPage,
      OmneStreamEngine.DEFAULT_HELP,
      iRule);
  }

  public virtual void registerSrvc(
        string sSrvc,
        string sPage,
        string sHelp, 
        int iRule) {
    RegInfo oRegInfo;
    lock(this) {
      // Errors building RegInfo are re-tagged as OM_PROTOCOL and page-reference errors as 1011,
      // both before any table entry exists.
      try {
        oRegInfo = new RegInfo(sSrvc, sPage, iRule);
      } catch (OMException e) {
        throw OMErrors.OMappend(e, OMErrors.OM_PROTOCOL, this, "registerSrvc");
      }

      try {
        PRO_oEnc.OMaddPageRef(sSrvc, sPage, sHelp, 0, false);
      } catch (OMException e) {
        throw OMErrors.OMappend(e, 1011, this, "registerSrvc");
      }

      // The indexer replaces any earlier entry with the same service name.
      PRO_oRegistrations[sSrvc] = oRegInfo;
      // A send failing with code 11 keeps the registration; any other failure removes both the
      // table entry and the page reference before rethrowing.
      if (getConnectionStatus() == 1) {
        try {
          PRO_oChannel.sendMsg(buildRegRq(oRegInfo));
        } catch (OMException e) {
          if (e.OMgetLastError() != 11) {
            //router returned failure
            PRO_oRegistrations.Remove(sSrvc);
            PRO_oEnc.OMremovePageRef(sSrvc);
            throw e;
          }
          // if connection is closed then the rq will be sent when reopened
        }
      }
      PRO_lSvcsRegistered++;
    }
  }

  /// <summary>
  /// The entry and its page reference are removed before the unregister message is sent, so even if
  /// sending then throws, the service is already gone locally.
  /// </summary>
  public virtual void unregisterSrvc(string sSrvc) {
    RegInfo oRegInfo;
    lock(this) {
      if (sSrvc == null) {
        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "unregisterSrvc");
      }

      oRegInfo = (RegInfo)PRO_oRegistrations[sSrvc];
      if (oRegInfo == null) {
        throw OMErrors.OMcreate(7, this, "unregisterSrvc");
      }
      PRO_oRegistrations.Remove(sSrvc);

      try {
        PRO_oEnc.OMremovePageRef(sSrvc);
      } catch (OMException e) {
        throw OMErrors.OMappend(e, 1011, this, "unregisterSrvc");
      }
      if (getConnectionStatus() == 1) {
        try {
          PRO_oChannel.sendMsg(buildUnregRq(oRegInfo));
        } catch (OMException e) {
          if (e.OMgetLastError() != 11) {
            throw e;
          } // otherwise unreg will be sent when channel reopens
        }
      } // if not open then rq will be handled on open
      PRO_lSvcsUnregistered++;
    }
  }

  /// <summary>
  /// The group is recorded only after the add message is sent or fails with code 11; any other send
  /// failure leaves no group recorded.
  /// </summary>
  public virtual void registerHotSpare(string sGroup) {
    lock(this) {
      if (PRO_sHotSpareGrp != null) {
        throw OMErrors.OMcreate(9, this, "registerHotSpare");
      }
      if (getConnectionStatus() == 1) {
        try {
          PRO_oChannel.sendMsg(buildAddHotSpareRq(sGroup));
        } catch (OMException e) {
          if (e.OMgetLastError() != 11) {
            throw e;
          }
        }
      }
      PRO_sHotSpareGrp = sGroup;
    }
  }

  /// <summary>
  /// Mirrors registerHotSpare: the group is cleared only after the remove message is sent or fails
  /// with code 11.
  /// </summary>
  public virtual void unregisterHotSpare() {
    lock(this) {
    if (PRO_sHotSpareGrp == null) {
      throw OMErrors.OMcreate(8, this, "unregisterHotSpare");
    }
    if (getConnectionStatus() == 1) {
      try {
        PRO_oChannel.sendMsg(buildRmvHotSpareRq(PRO_sHotSpareGrp));
      } catch (OMException e) {
        if (e.OMgetLastError() != 11) {
          throw e;
        }
      }
    }
    PRO_sHotSpareGrp = null;
    }
  }

  /// <summary>
  /// Read without lock(this); it may be null when no group is registered.
  /// </summary>
  public string getHotSpareGroup() {
    return PRO_sHotSpareGrp;
  }

  /// <summary>
  /// Short form: flash interval, timeout switch and timeout come from the engine defaults, and the
  /// watch is unpolled and activated.
  /// </summary>
  public virtual WatchInfo addWatch(
                             RqInfo oRqInfo,
                             string[] asKeysIn,
                             int iType,
                             WatchCb oNotify,
                             object oContext,
                             bool bFlash,
                             bool bEnabled) {

    return configureWatch(oRqInfo, asKeysIn, iType, oNotify, oContext, bFlash, PRO_lFlashInterval, PRO_bTimeOut, PRO_lTimeOut, bEnabled, false, true); 
  }

  public virtual WatchInfo addWatch(
                             RqInfo oRqInfo,
                             string[] asKeysIn,
                             int iType,
                             WatchCb oNotify,
                             object oContext,
                             bool bFlash,
                             long lFlashInterval,
                             bool bTimeOut,
                             long lTimeOut,
                             bool bEnabled,
                             bool bPolled,
                             bool bActivated) {

    return configureWatch(oRqInfo, asKeysIn, iType, oNotify, oContext, bFlash, lFlashInterval, bTimeOut, lTimeOut, bEnabled, bPolled, bActivated); 
  }

  /// <summary>
  /// Field-based watch without flash, enabled, unpolled and activated; bTacit decides whether a
  /// subscription message can be sent for it.
  /// </summary>
  public virtual WatchInfo addWatch(
                             int[] aiFlds,
                             string[] asData,
                             WatchCb oNotify,
                             object oContext,
                             bool bTacit) {

    return addWatch(aiFlds, asData, oNotify, oContext, false, 0, true, false, true, bTacit); 
  }

  /// <summary>
  /// Builds a watch on field/value pairs rather than an RqInfo: each pair becomes an OMField, the
  /// watch joins the subscriber list for that exact key array, and a subscription message goes out
  /// only when the list has just been created and the watch is not tacit.
  /// </summary>
  public virtual WatchInfo addWatch(
                             int[] aiFlds,
                             string[] asData,
                             WatchCb oNotify,
                             object oContext,
                             bool bFlash,
                             long lFlashInterval,
                             bool bEnabled,
                             bool bPolled,
                             bool bActivated,
                             bool bTacit) {
    WatchInfo oWatch = null;
    OMField[] aoKeys = null;
    IList oSubscribers = null;

    lock(this) {
      if (bFlash && lFlashInterval <= 0) {
        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
                                this, "addWatch");
      }
      oWatch = new WatchInfo(this, aiFlds, asData,
                   oNotify, PRO_sUpdateRq, PRO_sUpdateCancelRq, 
                   oContext, bFlash, lFlashInterval, bEnabled, bActivated);
      if (bTacit) {
        oWatch.PRO_bTacit = true;
      }
      // asData must be at least as long as aiFlds; a null value produces an OMField built from the
      // field number alone.
      aoKeys = new OMField[aiFlds.Length];
      for (int c = 0; c < aoKeys.Length; c++) {
        if (asData[c] != null) {
          aoKeys[c] = new OMField(aiFlds[c],asData[c]);
        } else {
          aoKeys[c] = new OMField(aiFlds[c]);
        }
      }
      // Watches on equal key arrays share one list, so its size tells whether a subscription for
      // those keys was already requested.
      if ((oSubscribers = (IList)PRO_oSubs.OMfind(aoKeys)) == null) {
        oSubscribers = new ArrayList();
        PRO_oSubs.OMadd(aoKeys, oSubscribers);
      }
      oSubscribers.Add(oWatch);  
      PRO_oWatches.Add(oWatch);
      // setPolled runs after the watch is in PRO_oWatches because it rejects watches missing from
      // that list.
      if (bPolled) {
        setPolled(oWatch);
      }
      if (bFlash) {
        oWatch.PRO_oFlasher.addObserver(PRO_oFlashHandler);
      } 
      // On a send failure other than 11 the whole key entry is removed from PRO_oSubs, which holds
      // only this watch since the count was 1.
      if (oSubscribers.Count == 1 && !bTacit) {
        // 1st watch 4 token so send updates rq
        if (bActivated && getConnectionStatus() == 1) {
          try {
            PRO_oChannel.sendRawMsg(oWatch.buildUpdatesRq());
          } catch (OMException e) {
            if (e.OMgetLastError() != 11) {
              PRO_oSubs.OMremove(aoKeys);
              PRO_oWatches.Remove(oWatch);
              if (bFlash) {
                oWatch.PRO_oFlasher.deleteObserver(PRO_oFlashHandler);
              }
              throw e;
            }
          }
        }
      }
      PRO_lWatchesAdded++;
    }

    return oWatch;
  }

  /// <summary>
  /// Adds another key set to an image watch: values are paired with the RqInfo key fields, the
  /// watch joins the subscriber list for them, a fresh image is requested and, for the first
  /// subscriber on an image-and-updates watch, an update subscription too.
  /// </summary>
  public virtual void expandWatch(
                             WatchInfo oWatch,
                             string[] asKeyData
  ) {
    RqInfo oRqInfo;
    OMRequest oUnderlyingRq;
    int[] aiKeys;
    OMField[] aoKeys;
    IList oSubs;

    lock(this) {
      if (oWatch == null || asKeyData == null) {
        throw OMErrors.OMcreate(11, 
          this, "expandWatch");
      }
      if (! containsWatch(oWatch)) {
        throw OMErrors.OMcreate(7, 
          this, "expandWatch");
      }
      // The nested ifs accept WATCH_IMAGE and WATCH_IMAGE_AND_UPDATES; any other type gives
      // OM_PROTOCOL.
      if (oWatch.getType() != WatchInfo.WATCH_IMAGE) 
        if (oWatch.getType() != WatchInfo.WATCH_IMAGE_AND_UPDATES) {
          throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
            this, "expandWatch");
        }

      // stop timeout on underlying rq if has one.
      oRqInfo = oWatch.getRqInfo();
      oUnderlyingRq = oWatch.getRqObj();
      // The pending timeout entry is removed from the call-out before the key checks; error 7 from
      // OMdelete is tolerated.
      if (oWatch.PRO_bTimeOut) {
        try {
          PRO_oCallOut.OMdelete(oWatch.PRO_oRequest);
        } catch (OMException e) {
          if (e.OMgetLastError() != 7)
            throw e;
        }
      }
      aiKeys = oRqInfo.getKeys();
      aoKeys = new OMField[aiKeys.Length];
      // Unlike the field-based overloads, every key field needs a non-null value here; a length
      // mismatch or a null value gives OM_PROTOCOL.
      if (aiKeys.Length != asKeyData.Length) {
        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
          this, "expandWatch");
      }
      for (int c = 0; c < aiKeys.Length; c++) {
        if (asKeyData[c] != null) {
          aoKeys[c] = new OMField(aiKeys[c],asKeyData[c]);
        } else {
          throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
            this, "expandWatch");
        }
      }
      // A false result from expandKeys is reported as error 8 before PRO_oSubs is touched.
      if (! oWatch.expandKeys(aoKeys, PRO_oSubs)) {
        throw OMErrors.OMcreate(8,
          this, "expandWatch");
      }

      if ((oSubs = (IList)PRO_oSubs.OMfind(aoKeys)) == null) {
        oSubs = new ArrayList();
        PRO_oSubs.OMadd(aoKeys, oSubs);
      }
      oSubs.Add(oWatch);  
      oWatch.expandImage(aoKeys);

      // A tacit watch gets only the local subscription: no clock restart, call-out entry or
      // messages.
      if (!oWatch.isTacit()) {
        if (oWatch.PRO_bTimeOut) {
          // The clock restarts for every non-tacit timed watch, but a call-out entry is inserted
          // only when the watch is activated.
          oWatch.PRO_oRequest.OMstartClock();
          if (oWatch.isActivated()) {
            PRO_oCallOut.OMinsert(oUnderlyingRq, oWatch, false, oUnderlyingRq.OMgetTimeOut());
          }
        }
        if (oWatch.isActivated() && getConnectionStatus() == 1) {
          try {
            PRO_oChannel.sendMsg(oUnderlyingRq.OMcreateRqNM(aoKeys));
            // Count 1 means this watch is the only subscriber on these keys, so no update
            // subscription exists for them yet.
            if (oSubs.Count == 1) {
              // first watch to token so send updates
              if (oWatch.getType() == WatchInfo.WATCH_UPDATES 
                || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) {
                PRO_oChannel.sendRawMsg(oWatch.buildExpandedUpdateRq(aoKeys));  
              }
            }
          } catch (OMException e) {
            if (e.OMgetLastError() != 11) {
              //should have worked. will work when we connect so don't retry.
              PRO_oSubs.OMremove(aoKeys);
              throw e;
            }
          }
        }
      }
    }
  }
  /// <summary>
  /// Field-based counterpart for update watches: null values are allowed and only the subscription
  /// side changes, with no image request or timeout.
  /// </summary>
  public virtual void expandWatch(
                             WatchInfo oWatch,
                             int[] aiFlds,
                             string[] asData
  ) {
    OMField[] aoKeys; 
    IList oSubs;

    lock(this) {
      if (oWatch == null || aiFlds == null || asData == null) {
        throw OMErrors.OMcreate(11, 
          this, "expandWatch");
      }
      if (aiFlds.Length != asData.Length) {
        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
          this, "expandWatch");
      }
      if (! containsWatch(oWatch)) {
        throw OMErrors.OMcreate(7, 
          this, "expandWatch");
      }
      if (oWatch.getType() != WatchInfo.WATCH_UPDATES 
                 && oWatch.getType() != WatchInfo.WATCH_IMAGE_AND_UPDATES) {
        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
          this, "expandWatch");
      }

      aoKeys = new OMField[aiFlds.Length];
      for (int c = 0; c < aiFlds.Length; c++) {
        if (asData[c] == null) {
          aoKeys[c] = new OMField(aiFlds[c]);
        } else {
          aoKeys[c] = new OMField(aiFlds[c],asData[c]);
        }
      }
      // A false result from expandSub is reported as error 8 before PRO_oSubs is touched.
      if (! oWatch.expandSub(aoKeys, PRO_oSubs)) {
        throw OMErrors.OMcreate(8,
          this, "expandWatch");
      }

      if ((oSubs = (IList)PRO_oSubs.OMfind(aoKeys)) == null) {
        oSubs = new ArrayList();
        PRO_oSubs.OMadd(aoKeys, oSubs);
      }
      oSubs.Add(oWatch);  

      // The subscription is sent only for the first watch on these keys and only when the watch is
      // activated, not tacit and at status 1.
      if (oSubs.Count == 1) {
        // first watch to subscription so send updates
        if (oWatch.isActivated() && !oWatch.isTacit() 
            && getConnectionStatus() == 1) {
          try {
            PRO_oChannel.sendRawMsg(oWatch.buildExpandedUpdateRq(aoKeys));  
          } catch (OMException e) {
            if (e.OMgetLastError() != 11) {
              //should have worked. will work when we connect so don't retry.
              PRO_oSubs.OMremove(aoKeys);
              throw e;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Reverse of the key-based expandWatch: the watch drops the keys and their image, leaves the
  /// subscriber list, and when that list empties the entry is deleted and a contracted update
  /// request is sent.
  /// </summary>
  public virtual void contractWatch(
                             WatchInfo oWatch,
                             string[] asKeyData
  ) {
    RqInfo oRqInfo;
    int[] aiKeys;
    OMField[] aoKeys;
    IList oSubs;

    lock(this) {
      if (oWatch == null || asKeyData == null) {
        throw OMErrors.OMcreate(11, 
          this, "contractWatch");
      }
      if (! containsWatch(oWatch)) {
        throw OMErrors.OMcreate(7, 
          this, "contractWatch");
      }
      if (oWatch.getType() != WatchInfo.WATCH_IMAGE) 
        if (oWatch.getType() != WatchInfo.WATCH_IMAGE_AND_UPDATES) {
          throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
            this, "contractWatch");
        }

      oRqInfo = oWatch.getRqInfo();
      aiKeys = oRqInfo.getKeys();
      aoKeys = new OMField[aiKeys.Length];
      if (aiKeys.Length != asKeyData.Length) {
        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
          this, "contractWatch");
      }
      for (int c = 0; c < aiKeys.Length; c++) {
        if (asKeyData[c] != null) {
          aoKeys[c] = new OMField(aiKeys[c],asKeyData[c]);
        } else {
          throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
            this, "contractWatch");
        }
      }
      // A false result from contractKeys is reported as error 7 before the subscriber list is
      // touched.
      if (! oWatch.contractKeys(aoKeys)) {
        throw OMErrors.OMcreate(7,
          this, "contractWatch");
      }

      oSubs = (IList)PRO_oSubs.OMfind(aoKeys);
      oSubs.Remove(oWatch);  
      oWatch.contractImage(aoKeys);
      // The key entry is removed only once empty, so other watches on the same keys keep their
      // subscription.
      if (oSubs.Count == 0) {
        // no more watches to this sub so no need for sub
        // call or timeout call
        PRO_oSubs.OMremove(aoKeys);
        if (oWatch.isActivated() && !oWatch.isTacit() 
            && getConnectionStatus() == 1) {
          try {
            PRO_oChannel.sendRawMsg(oWatch.buildContractedUpdateRq(aoKeys));
          } catch (OMException e) {
            if (e.OMgetLastError() != 11) {
              //should have worked. will work when we connect so don't retry.
              throw e;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Field-based reverse of the field-based expandWatch, with the same validation order; the
  /// contracted request goes out only once no watch remains on these fields.
  /// </summary>
  public virtual void contractWatch(
                             WatchInfo oWatch,
                             int[] aiFlds,
                             string[] asData
  ) {
    lock(this) {
    if (oWatch == null || aiFlds == null || asData == null) {
      throw OMErrors.OMcreate(11, 
        this, "contractWatch");
    }
    if (aiFlds.Length != asData.Length) {
      throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
        this, "contractWatch");
    }
    if (! containsWatch(oWatch)) {
      throw OMErrors.OMcreate(7, 
        this, "contractWatch");
    }
    OMField[] aoKeys = new OMField[aiFlds.Length];
    for (int c = 0; c < aiFlds.Length; c++) {
      if (asData[c] == null) {
        aoKeys[c] = new OMField(aiFlds[c]);
      } else {
        aoKeys[c] = new OMField(aiFlds[c],asData[c]);
      }
    }
    if (! oWatch.contractSub(aoKeys)) {
      throw OMErrors.OMcreate(7,
        this, "contractWatch");
    }

    IList oSubs = (IList)PRO_oSubs.OMfind(aoKeys);
    oSubs.Remove(oWatch);  
    if (oSubs.Count == 0) {
      // no more watches to this sub so no need for sub
      // call or timeout call
      PRO_oSubs.OMremove(aoKeys);
      if (oWatch.isActivated() && !oWatch.isTacit() 
          && getConnectionStatus() == 1) {
        try {
          PRO_oChannel.sendRawMsg(oWatch.buildContractedUpdateRq(aoKeys));
        } catch (OMException e) {
          if (e.OMgetLastError() != 11) {
            //should have worked. will work when we connect so don't retry.
            throw e;
          }
        }
      }
    }
    }
  }

  /// <summary>
  /// Checks the type and, when an RqInfo is given, that addRqInfo registered it; a null RqInfo is
  /// passed to WatchFinder unchanged, and PRO_oRqKeys is read without lock(this).
  /// </summary>
  public WatchFinder getWatchFinder(RqInfo oRqInfo, int iType) 
  {
    if (iType != WatchInfo.WATCH_IMAGE && iType != WatchInfo.WATCH_UPDATES 
                  && iType != WatchInfo.WATCH_IMAGE_AND_UPDATES) {
      throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "getWatchFinder");
    } else if (oRqInfo != null && !PRO_oRqKeys.Contains(oRqInfo)) {
      throw OMErrors.OMcreate(11,
          this, "getWatchFinder");
    }

    return(new WatchFinder(iType, oRqInfo));    
  }

  /// <summary>
  /// Finds the RqInfo by name and exact key order: name px with keys {1,2} matches an entry px
  /// {1,2} but not {2,1} or {1,2,3}; the first match wins and none gives error 11.
  /// </summary>
  public WatchFinder getWatchFinder(int iType, string sRq, int[] aiKeys) {
    RqInfo oRqInfo = null;
    
    if (iType != WatchInfo.WATCH_IMAGE && iType != WatchInfo.WATCH_UPDATES 
                  && iType != WatchInfo.WATCH_IMAGE_AND_UPDATES) {
      throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "getWatchFinder");
    } else {
      bool bFound = false;
      for (int c = 0; c < PRO_oRqKeys.Count; c++) {
        oRqInfo = (RqInfo)PRO_oRqKeys[c];
        if (oRqInfo.PRO_sRqName.CompareTo(sRq) == 0 && aiKeys.Length == oRqInfo.PRO_aiKeys.Length) {
          bool bMatch = true;
          for (int d = 0; d < aiKeys.Length ; d++) {
            if (aiKeys[d] != oRqInfo.PRO_aiKeys[d]) {
              bMatch = false;
              break;
            }
          }
          if (bMatch) {
            bFound = true;
            break;
          }
        }
      }
      if (!bFound) {
        throw OMErrors.OMcreate(11,
            this, "getWatchFinder");
      }
    }

    return(new WatchFinder(iType, oRqInfo));    
  }

  /// <summary>
  /// Undoes what addWatch, configureWatch and expandWatch set up: polling, list membership,
  /// filters, flash observer, the image request's call-out and table entries, every subscriber list
  /// the watch is on, and finally the server subscription for update watches.
  /// </summary>
  public virtual void removeWatch(WatchInfo oWatch) {
    OMField[] aoKeys;
    IList oSubs;
    WatchInfo oCurrent;
    OMMessage requestMsg;

    lock(this) {
      if (oWatch == null) {
        throw OMErrors.OMcreate(11, 
          this, "removeWatch");
      }
      if (! PRO_oWatches.Contains(oWatch)) {
        throw OMErrors.OMcreate(7, 
          this, "removeWatch");
      }

      // setAsync must run while the watch is still in PRO_oWatches, because it rejects watches
      // missing from that list.
      if (PRO_oPolledWatches.Contains(oWatch)) {
        setAsync(oWatch);
      }
      
      PRO_oWatches.Remove(oWatch);
      detachFilters(oWatch);
      if (oWatch.PRO_bNotifyFlash) {
        oWatch.PRO_oFlasher.deleteObserver(PRO_oFlashHandler);
      }
      if (oWatch.PRO_oRequest != null) {  // rq watch
        if (oWatch.isActivated() && oWatch.PRO_bTimeOut) {
          try {
            PRO_oCallOut.OMdelete(oWatch.PRO_oRequest);
          } catch (OMException e) {
            if (e.OMgetLastError() != 7) {
              throw e;
            }
          }
        }
        PRO_oWatchRqs.Remove(oWatch.PRO_oRequest.OMgetId());
      }
      if (oWatch.PRO_oKeysList != null) {
        // For each key array the watch is found in the shared list by reference and removed; only
        // an emptied list causes the key entry itself to be removed.
        for (int c = 0, l = oWatch.PRO_oKeysList.Count ; c < l ; c++) {
          aoKeys = (OMField[])oWatch.PRO_oKeysList[c];
          oSubs = (ArrayList)PRO_oSubs.OMfind(aoKeys);
          if (oSubs != null) {
            for (int d = 0, k = oSubs.Count ; d < k; d++) {
              oCurrent = (WatchInfo)oSubs[d];
              if (oCurrent == oWatch) {
                oSubs.RemoveAt(d);
                if (oSubs.Count == 0) {
                  PRO_oSubs.OMremove(aoKeys);
                }
                break;
              }
            }
          }
        }
      }
      if (oWatch.PRO_oFldsList != null) {
        for (int c = 0, l = oWatch.PRO_oFldsList.Count; c < l; c++) {
          aoKeys = (OMField[])oWatch.PRO_oFldsList[c];
          oSubs = (IList)PRO_oSubs.OMfind(aoKeys);
          if (oSubs != null) {
            for (int d = 0, k = oSubs.Count; d < k; d++) {
              oCurrent = (WatchInfo)oSubs[d];
              if (oCurrent == oWatch) {
                oSubs.RemoveAt(d);
                if (oSubs.Count == 0) {
                  PRO_oSubs.OMremove(aoKeys);
                }
                break;
              }
            }
          }
        }
      }

      PRO_lWatchesRemoved++;
      // The flags are set before the cancel is built, so the watch is marked deleted and disabled
      // even if sending then throws.
      oWatch.PRO_bDeleted = true;
      oWatch.PRO_bEnabled = false;
      oWatch.PRO_bNotifyFlash = false;
      if (oWatch.isActivated() && !oWatch.isTacit() && getConnectionStatus() == 1) { 
        if (oWatch.getType() == WatchInfo.WATCH_UPDATES || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) {
          try {
            // buildCancelUpdatesRq gets the already updated subscription table; a zero-length
            // result is not sent.
            requestMsg = oWatch.buildCancelUpdatesRq(PRO_oSubs);
            if (requestMsg.OMgetMsgLen() > 0) {
              PRO_oChannel.sendRawMsg(requestMsg);
            }
          } catch (OMException e) {
            if (e.OMgetLastError() != 11) {
              throw e;
            }
          }
        }
      }
    }
  }


  /// <summary>
  /// Only the watch's enabled flag changes and nothing is sent; an already enabled watch gives
  /// error 8.
  /// </summary>
  public virtual void enableWatch(WatchInfo oWatch) {
    lock(this) {
      if (oWatch == null) {
        throw OMErrors.OMcreate(11, 
          this, "enableWatch");
      }
      if (! PRO_oWatches.Contains(oWatch)) {
        throw OMErrors.OMcreate(7, 
          this, "enableWatch");
      }
      if (oWatch.isEnabled()) {
        throw OMErrors.OMcreate(8, 
          this, "enableWatch"); 
      }
      oWatch.enable();
    }
  }

 /// <summary>
 /// Activation is when a watch created with bActivated false first reaches the server: timed
 /// watches get a clock start and call-out entry, then update subscription and image request are
 /// sent by type, and the watch is marked activated; a tacit watch or status other than 1 gets only
 /// the flag.
 /// </summary>
 public virtual void activateWatch(WatchInfo oWatch) {
   lock(this) {
      OMRequest oRq = null;

      if (oWatch == null) {
        throw OMErrors.OMcreate(11, 
          this, "activateWatch");
      }
      if (! PRO_oWatches.Contains(oWatch)) {
        throw OMErrors.OMcreate(7, 
          this, "activateWatch");
      }
      if (oWatch.isActivated()) {
        throw OMErrors.OMcreate(8, 
          this, "activateWatch"); 
      }

      if (!oWatch.isTacit() && getConnectionStatus() == 1) { 
        if (oWatch.PRO_bTimeOut) {
          oRq = oWatch.getRqObj();
          long lRqTimeout = oRq.OMgetTimeOut();
          oRq.OMstartClock();

          PRO_oCallOut.OMinsert(oRq, oWatch, false, lRqTimeout);
        }
        try {
          if (oWatch.getType() == WatchInfo.WATCH_UPDATES || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) {
            PRO_oChannel.sendRawMsg(oWatch.buildUpdatesRq());
          }
          if (oWatch.getType() == WatchInfo.WATCH_IMAGE || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) {
            PRO_oChannel.sendMsg(oWatch.PRO_oRequest.OMgetRqNM());
          }
        } catch (OMException e) {
          // Other failures remove the call-out entry and rethrow before activate runs, so the
          // watch stays inactive and a later call is accepted.
          if (e.OMgetLastError() != 11) {
            if (oWatch.PRO_bTimeOut) {
              PRO_oCallOut.OMdelete(oRq);
            }
            throw e;
          }
        }
      }            
      oWatch.activate();
    }
  }

  public virtual void disableWatch(WatchInfo oWatch) {
    lock(this) {
      if (oWatch == null) {
        throw OMErrors.OMcreate(11, 
          this, "disableWatch");
      }
      if (! PRO_oWatches.Contains(oWatch)) {
        throw OMErrors.OMcreate(7, 
          this, "disableWatch");
      }
      if (! oWatch.isEnabled()) {
        throw OMErrors.OMcreate(8, 
          this, "disableWatch"); 
      }
      oWatch.disable();
    }
  }

  /// <summary>
  /// PRO_iPolledWatchCount tracks the size of PRO_oPolledWatches; the poll timer starts on the
  /// change from 0 to 1, and setAsync stops it on the change from 1 to 0.
  /// </summary>
  public void setPolled(WatchInfo oWatch) {
    lock(this) {
      if (oWatch == null) {
        throw OMErrors.OMcreate(11, this, "setPolled");
      }
      if (!PRO_oWatches.Contains(oWatch)) {
        throw OMErrors.OMcreate(7, this, "setPolled");
      }
      if (oWatch.PRO_bPolled) {
        throw OMErrors.OMcreate(8, this, "setPolled");
      }
      oWatch.setPolled();
      PRO_oPolledWatches.Add(oWatch);
      PRO_iPolledWatchCount++;
      if (PRO_iPolledWatchCount == 1) {
        startTimer(PRO_sPollTimer);
      }
    }
  }

  /// <summary>
  /// With three polled watches, making one async leaves the count at 2 and the timer running.
  /// </summary>
  public void setAsync(WatchInfo oWatch) {
    lock(this) {
      if (oWatch == null) {
        throw OMErrors.OMcreate(11, this, "setAsync");
      }
      if (!PRO_oWatches.Contains(oWatch)) {
        throw OMErrors.OMcreate(7, this, "setAsync");
      }
      if (!oWatch.PRO_bPolled) {
        throw OMErrors.OMcreate(8, this, "setAsync");
      }
      oWatch.setAsync();
      PRO_oPolledWatches.Remove(oWatch);
      PRO_iPolledWatchCount--;
      if (PRO_iPolledWatchCount == 0) {
        stopTimer(PRO_sPollTimer);
      }
    }
  }

  /// <summary>
  /// Tacit watches, including those behind else counters, are kept; removeElseCounter removes
  /// those.
  /// </summary>
  public virtual void removeAllWatches() {
    int c, l;

    lock(this) {
      // careful because watches get removed from list
      IList oTmp  = new ArrayList(PRO_oWatches); 
      for (c = 0, l = oTmp.Count; c < l; c++) {
        WatchInfo oWatch = (WatchInfo)oTmp[c];
        if (!oWatch.isTacit()) {
          removeWatch(oWatch);
        }
      }
    }
  }
  
  public virtual void enableAllWatches() {
    int c, l;
 
    lock(this) {
      for (c = 0, l = PRO_oWatches.Count; c < l; c++) {
        if (!((WatchInfo)PRO_oWatches[c]).isEnabled()) {
          enableWatch((WatchInfo)PRO_oWatches[c]);
        }
      }
    }
  }

  public virtual void disableAllWatches() {
    int c, l;

    lock(this) {
      for (c = 0, l = PRO_oWatches.Count; c < l; c++) {
        if (((WatchInfo)PRO_oWatches[c]).isEnabled()) {
          disableWatch((WatchInfo)PRO_oWatches[c]);
        }
      }
    }
  }

  /// <summary>
  /// setPolled changes only PRO_oPolledWatches, not PRO_oWatches, so iterating the live list here
  /// works.
  /// </summary>
  public virtual void setAllWatchesPolled() {
    WatchInfo oWatch;

    lock(this) {
      for (int c = 0, l = PRO_oWatches.Count; c < l; c++) {
        oWatch = (WatchInfo)PRO_oWatches[c];
        if (oWatch.isPolled() == false) {
          setPolled(oWatch);
        }
      }
    }
  }

  public virtual void setAllWatchesAsync() {
    WatchInfo oWatch;

    lock(this) {
      for (int c = 0, l = PRO_oWatches.Count; c < l; c++) {
        oWatch = (WatchInfo)PRO_oWatches[c];
        if (oWatch.isPolled()) {
          setAsync(oWatch);
        }
      }
    }
  }

  /// <summary>
  /// Only requests from addRq and addRqDontStore are removed; watch image requests live in
  /// PRO_oWatchRqs and stay.
  /// </summary>
  public virtual void removeAllRqs() {
    int c, l;

    lock(this) {
      // careful because requests get removed from list
      IList oTmp  = new ArrayList(PRO_oOtherRqs.Values);
      for (c = 0, l = oTmp.Count; c < l; c++) {
        removeRq((OMRequest)oTmp[c]);
      }
    }
  }

  /// <summary>
  /// Re-requests the image for an activated image watch; checks run in order null, tacit, unknown,
  /// not activated, status, type.
  /// </summary>
  public virtual void refreshImage(WatchInfo oWatch, bool bFlash) { 
    lock(this) {
      OMRequest oUnderlyingRq = null;

      if (oWatch == null) {
        throw OMErrors.OMcreate(11, 
          this, "refreshImage");
      }
      if (oWatch.isTacit()) {
        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL,
          this, "refreshImage");
      }
      if (! PRO_oWatches.Contains(oWatch)) {
        throw OMErrors.OMcreate(7, 
          this, "refreshImage");
      }
      if (! oWatch.isActivated()) {
        throw OMErrors.OMcreate(11, 
          this, "refreshImage");
      }
      if (getConnectionStatus() != 1) {
        throw OMErrors.OMcreate(11, 
          this, "refreshImage");
      }
      if (oWatch.getType() != WatchInfo.WATCH_IMAGE && oWatch.getType() != WatchInfo.WATCH_IMAGE_AND_UPDATES) {
        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
          this, "refreshImage");
      }
      // The flash observer is always detached first and added back only when bFlash, so each
      // refresh leaves at most the one observer added here.
      oWatch.PRO_oFlasher.deleteObserver(PRO_oFlashHandler);
      if (bFlash) {
        oWatch.PRO_oFlasher.addObserver(PRO_oFlashHandler);
        oWatch.enableFlash();
      } else {
        oWatch.disableFlash();
      }
      oUnderlyingRq = oWatch.getRqObj();
      long lRqTimeout = oUnderlyingRq.OMgetTimeOut();
      // The timeout is saved before OMreset and set again afterwards, then the request gets a
      // freshly built image message.
      oUnderlyingRq.OMreset();
      oUnderlyingRq.OMsetRqNM(oWatch.buildImageRq());
      if (oWatch.PRO_bTimeOut) {
        oUnderlyingRq.OMsetTimeOut(lRqTimeout);
        oUnderlyingRq.OMstartClock();
        try {
          // Error 8 from OMinsert is handled by deleting the existing entry and inserting again,
          // with the clock just restarted.
          PRO_oCallOut.OMinsert(oUnderlyingRq, oWatch, false, lRqTimeout);
        } catch (OMException e) {
          if (e.OMgetLastError() != 8) {
            throw e;
          }
          PRO_oCallOut.OMdelete(oUnderlyingRq);
          PRO_oCallOut.OMinsert(oUnderlyingRq, oWatch, false, lRqTimeout);
        }
      }
      PRO_oChannel.sendMsg(oUnderlyingRq.OMgetRqNM());  
    }
  }

  /// <summary>
  /// Only requests carrying an RqCb can be resent; a saved timeout of zero skips the call-out, as
  /// configureRq does.
  /// </summary>
  public virtual void resendRq(OMRequest oRq) { 
    lock(this) {
      if (oRq == null) {
        throw OMErrors.OMcreate(11, 
          this, "resendRq");
      }
      RqCb oCb = (RqCb)oRq.OMgetCbObj();
      if (oCb == null) {
        throw OMErrors.OMcreate(7, this, "resendRq");
      }
      if (getConnectionStatus() != 1) {
        throw OMErrors.OMcreate(11, 
          this, "resendRq");
      }
      
      long lRqTimeout = oRq.OMgetTimeOut();
      oRq.OMreset();
      if (lRqTimeout != 0) {
        oRq.OMstartClock();
        oRq.OMsetTimeOut(lRqTimeout);
        try {
          PRO_oCallOut.OMinsert(oRq, oCb, false, lRqTimeout);
        } catch(OMException e) {
          if (e.OMgetLastError() != 8) {
            throw e;
          }
          PRO_oCallOut.OMdelete(oRq);
          PRO_oCallOut.OMinsert(oRq, oCb, false, lRqTimeout);
        }
      }
      PRO_oChannel.sendMsg(oRq.OMgetRqNM());
     }
  }

  /// <summary>
  /// These pass-throughs test status 1 without lock(this) and report any other status as error 11.
  /// </summary>
  public void sendMsg(OMNM oMsg) {
    if (getConnectionStatus() == 1) {
      PRO_oChannel.sendMsg(oMsg);
    } else {
      throw OMErrors.OMcreate(11, this, "sendMsg");
    }
  }

  public void sendRawMsg(OMMessage oMsg) {
    if (getConnectionStatus() == 1) {
      PRO_oChannel.sendRawMsg(oMsg);
    } else {
      throw OMErrors.OMcreate(11, this, "sendRawMsg");
    }
  }

  public void sendSelf(OMMessage oMsg) {
    if (getConnectionStatus() == 1) {
      PRO_oChannel.sendSelf(oMsg);
    } else {
      throw OMErrors.OMcreate(11, this, "sendSelf");
    }
  }

  public void dropQueue() {
    PRO_oChannel.dropQueue();
  }

  // timer methods
  public string addTimer(OMTimerCallback oCallback, long lFreq, object oContext) {
    // Timers and events belong to the channel; the engine's own poll timer is created through this
    // method during initialisation.
    return PRO_oChannel.addTimer(oCallback, lFreq, oContext);
  }

  public void startTimer(string sTimer) {
    PRO_oChannel.startTimer(sTimer);
  }

  public void setTimerFreq(string sTimer, long lFreq) {
    PRO_oChannel.setTimerFreq(sTimer, lFreq);
  }

  public void stopTimer(string sTimer) {
    PRO_oChannel.stopTimer(sTimer);
  }

  public void removeTimer(string sTimer) {
    PRO_oChannel.removeTimer(sTimer);
  }

  // event methods 
  public string postEvent(OMTimerCallback oCallback, long lDelay, object oContext) {
    // The four-argument form passes bAsync on to the channel; both return the event handle used by
    // cancelEvent.
    return PRO_oChannel.postEvent(oCallback, lDelay, oContext);
  }
  
  public string postEvent(OMTimerCallback oCallback, long lDelay, bool bAsync, object oContext) {
    return PRO_oChannel.postEvent(oCallback, lDelay, bAsync, oContext);
  }

  public void cancelEvent(string sEvent) {
    PRO_oChannel.cancelEvent(sEvent);
  }

  // access to internals methods
  public IList getFilterList() {
    // Each list getter copies under lock(this); the elements are the engine's own objects, not
    // copies.
    IList oRetVal;
    lock(this) {
      oRetVal = new ArrayList(PRO_oFilters);
    }
    return oRetVal;
  }

  public virtual IList getRqInfoList() {
    IList oRetVal;
    lock(this) {
      oRetVal = new ArrayList(PRO_oRqKeys);
    }
    return oRetVal;
  }

  public virtual IList getWatchList() {
    IList oRetVal;
    lock(this) {
      oRetVal = new ArrayList(PRO_oWatches);
    }
    return oRetVal;
  }

  public virtual IList getElseCounters() {
    IList oRetVal;
    lock(this) {
      oRetVal = new ArrayList(PRO_oElseCounters);
    }
    return oRetVal;
  }

  public virtual IList getRqList() {
    IList oRetVal;
    lock(this) {
      oRetVal = new ArrayList(PRO_oOtherRqs.Values);
    }
    return oRetVal;
  }

  public virtual IList getSuspRqs() {
    IList oRetVal;
    lock(this) {
      oRetVal = new ArrayList(PRO_oResumableRqs.Values);
    }
    return oRetVal;
  }

  /// <summary>
  /// Returns false only for an unknown key; a request with no resume message is still removed and
  /// reported as true.
  /// </summary>
  public virtual bool resumeSuspRq(string sKey) {
    bool bRetVal;
    lock(this) {
      OMRequest oRq;
      OMNM oResumeRq;
      if (!PRO_oResumableRqs.Contains(sKey)) {
        bRetVal = false;
      } else {
        oRq = (OMRequest)PRO_oResumableRqs[sKey];
        // remove it now else sending rq might rerecieve suspended status
        PRO_oResumableRqs.Remove(sKey);
        if ((oResumeRq = oRq.OMgetResumeRq()) != null) {
          // sendMsg throws error 11 when status is not 1, after the entry has already been
          // removed.
          sendMsg(oResumeRq);
        }
        bRetVal = true;
      }
    }
    return(bRetVal);
  }

  /// <summary>
  /// Unlike resumeSuspRq, a request without an abort message returns false, although it has still
  /// been removed from the table.
  /// </summary>
  public bool abortSuspRq(string sKey) {
    bool bRetVal;
    lock(this) {
      OMNM oAbortRq;
      OMRequest oRq;
      if (!PRO_oResumableRqs.Contains(sKey)) {
        bRetVal = false;
      } else {
        oRq = (OMRequest)PRO_oResumableRqs[sKey];
        PRO_oResumableRqs.Remove(sKey);
        if ((oAbortRq = oRq.OMgetAbortRq()) != null) {
          sendMsg(oAbortRq);
          bRetVal = true;
        } else {
          bRetVal = false;
        }
      }      
    }
    return(bRetVal);
  }

  /// <summary>
  /// Drops the entry without sending anything; Hashtable.Remove ignores a key that is not present.
  /// </summary>
  public void unsuspendRq(OMRequest oRq) {
    lock(this) {
      PRO_oResumableRqs.Remove(oRq.OMgetSuspKey());
    }
  }

  /// <summary>
  /// Lookup without lock(this); the expand and contract methods call it while already holding that
  /// lock.
  /// </summary>
  public virtual bool containsWatch(WatchInfo oWatch) {
    if (oWatch == null) {
      throw OMErrors.OMcreate(11, 
        this, "containsWatch");
    }
    return PRO_oWatches.Contains(oWatch);
  }

  /// <summary>
  /// An else counter is a tacit field watch whose callback is the shared ElseCounterCb; no
  /// subscription message is sent for it, and the watch context is set to the counter after the
  /// counter is built from the watch.
  /// </summary>
  public ElseCounter addElseCounter(
                              int[] aiFlds,
                              string[] asData) {

    ElseCounter oEC;
    WatchInfo oWatch;
    
    lock(this) {
      oWatch = addWatch(
           aiFlds,
           asData,
           PRO_oCounterCB,
           null,
           true);
      oEC = new ElseCounter(oWatch);
      oWatch.PRO_oContext = oEC; // loop back
      PRO_oElseCounters.Add(oEC);
    }
    return oEC;
  }

  /// <summary>
  /// The counter is removed from the list first, then its watch through removeWatch, since
  /// removeAllWatches skips tacit watches.
  /// </summary>
  public void removeElseCounter(ElseCounter oCounter) {
    lock(this) {
      if (!PRO_oElseCounters.Contains(oCounter)) {
        throw OMErrors.OMcreate(7,
          this, "removeElseCounter");
      }
      PRO_oElseCounters.Remove(oCounter);
      removeWatch(oCounter.PRO_oWatch);
    }
  }

  public void resetElseCounter(ElseCounter oCounter) {
    lock(this) {
      if (!PRO_oElseCounters.Contains(oCounter)) {
        throw OMErrors.OMcreate(7,
          this, "resetElseCounter");
      }
      oCounter.reset();
    }
  }

  /// <summary>
  /// Looks up by request id in PRO_oOtherRqs, so watch image requests are not found here.
  /// </summary>
  public virtual bool containsRq(OMRequest oRq) {
    if (oRq == null) {
      throw OMErrors.OMcreate(11, 
        this, "containsRq");
    }
    return PRO_oOtherRqs.Contains(oRq.OMgetId());
  }
  
  public virtual void dumpFilterSubscriptions() {
    PRO_oFilterSubs.OMdump();
  }

  public virtual void dumpFilterSubscriptions(StringBuilder oBuf) {
    PRO_oFilterSubs.OMdump(oBuf);
  }

  public virtual void dumpSubscriptions() {
    PRO_oSubs.OMdump();
  }

  public virtual void dumpSubscriptions(StringBuilder oBuf) {
    PRO_oSubs.OMdump(oBuf);
  }

  /// <summary>
  /// Writes each subscription meter count to standard output, one labelled line per meter.
  /// </summary>
  public virtual void dumpSubscriptionMeters() {
    OMSubscriptionMeters oMeters = PRO_oSubs.OMgetMeters();
    Console.Out.WriteLine("   additions : "+oMeters.OMgetAdditions());
    Console.Out.WriteLine("    removals : "+oMeters.OMgetRemovals());
    Console.Out.WriteLine("     matches : "+oMeters.OMgetMatches());
    Console.Out.WriteLine("good matches : "+oMeters.OMgetGoodMatches());
    Console.Out.WriteLine(" bad matches : "+oMeters.OMgetBadMatches());
  }

  public virtual void dumpCallOut() {
      if (PRO_oCallOut != null) {
          PRO_oCallOut.OMdump();
      }
  }

  public virtual void setConnectionListener(OMConnectionListener oListener) {
    PRO_oChannel.setConnectionListener(oListener);
  }

  /// <summary>
  /// Only stored here; no method in this class calls the listener.
  /// </summary>
  public virtual void setCmdListener(CmdCb oListener) {
    PRO_oCmdCb = oListener;
  }

  /// <summary>
  /// The listener is set before the heartbeat is enabled.
  /// </summary>
  public virtual void enableHeartbeat(HeartbeatListener oListener, long lInterval) {
    lock(this) {
      PRO_oChannel.setHeartbeatListener(oListener);
      PRO_oChannel.enableHeartbeat(lInterval);
    }
  }

  public virtual void disableHeartbeat() {
    lock(this) {
      PRO_oChannel.disableHeartbeat();
    }
  }

  /// <summary>
  /// Affects only watches later made by the short addWatch overload; it is not locked.
  /// </summary>
  public virtual void setTimeOut(long lTimeOut) {
    if (lTimeOut <= 0) {
      throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL,
        this, "setTimeOut");
    }
    PRO_lTimeOut = lTimeOut;
  }

  public virtual void setFlashInterval(long lFlashInterval) {
    if (lFlashInterval <= 0) {
      throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL,
        this, "setFlashInterval");
    }
    PRO_lFlashInterval = lFlashInterval;
  }

  public virtual long getFlashInterval() {
    return PRO_lFlashInterval;
  }

  public virtual bool inQuietMode() {
    return PRO_bQuietMode;
  }

  public virtual bool timeoutEnabled() {
    return PRO_bTimeOut;
  }

  public virtual void enableTimeOut() {
    PRO_bTimeOut = true;
  }

  public virtual void disableTimeOut() {
    PRO_bTimeOut = false;
  }

  public virtual OMNEVerse getOmneVerse() {
    return PRO_oVerse;
  }
  
  public virtual OmneChannel getOmneChannel() {
    return PRO_oChannel;
  }

  public virtual void setCaller(object oCaller) {
    PRO_oCaller = oCaller;
  }
   
  public virtual object getCaller() {
    return PRO_oCaller;
  }
 
  /// <summary>
  /// Only allowed between start and stop; otherwise error 11.
  /// </summary>
  public virtual void addDevice(string sDevice) {
    lock(this) {
      if (stopped() || !started()) {
        throw OMErrors.OMcreate(11, this, "addDevice");
      }
      PRO_oChannel.addDevice(sDevice);
    }
  }

  public virtual void removeDevice(string sDevice) {
    lock(this) {
      if (stopped() || !started()) {
        throw OMErrors.OMcreate(11, this, "removeDevice");
      }
      PRO_oChannel.removeDevice(sDevice);
    }
  }

  public void setCertName(string sName) {
    PRO_oChannel.setCertName(sName);
  }

  public string getCertName() {
    return PRO_oChannel.getCertName();
  }

  public virtual OseEnc getEnc() {
    return PRO_oEnc;
  }

  public virtual long getCurSeqNum() {
    return PRO_lSeqNum;
  }


  /// <summary>
  /// A null name gives error 11; the new name reaches only watches created afterwards.
  /// </summary>
  public void setUpdateRq(string sRq) {
    if (sRq == null) {
      throw OMErrors.OMcreate(11, 
        this, "setUpdateRq");
    }
    PRO_sUpdateRq = sRq;
  }

  public void setUpdateCancelRq(string sRq) {
    if (sRq == null) {
      throw OMErrors.OMcreate(11, 
        this, "setUpdateCancelRq");
    }
    PRO_sUpdateCancelRq = sRq;
  }

  public string getUpdateRq() {
    return PRO_sUpdateRq;
  }

  public string getUpdateCancelRq() {
    return PRO_sUpdateCancelRq;
  }

  public void addAdminPage(string sPage) {
    lock(this) {
      PRO_oChannel.addAdminPage(sPage);
    }
  }

  public void replaceAdminPage(string sOrigPage, string sNewPage) {
    lock(this) {
      PRO_oChannel.replaceAdminPage(sOrigPage, sNewPage);
    }
  }

  /// <summary>
  /// Writes requests of activated, non-tacit watches to sFile: iType WATCH_IMAGE keeps only image
  /// requests, WATCH_UPDATES only update subscriptions, any other value both; an image-and-updates
  /// watch saved with WATCH_IMAGE writes only its image request.
  /// </summary>
  public void saveWatches(string sFile, int iType) {
    WatchInfo oWatch;
    OMFileStream oFile = null;
    
    lock(this) {
      try {
        oFile = new OMFileStream(2, sFile, "outfile");
        for (int c = 0; c < PRO_oWatches.Count; c++) {
          oWatch = (WatchInfo)PRO_oWatches[c];
          if (oWatch.isActivated() && !oWatch.isTacit()) {     
            if ((oWatch.getType() == WatchInfo.WATCH_UPDATES || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) && iType != WatchInfo.WATCH_IMAGE) {
              oFile.OMputMessage(oWatch.buildUpdatesRq());
            }
            if ((oWatch.getType() == WatchInfo.WATCH_IMAGE || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) && iType != WatchInfo.WATCH_UPDATES) {
              oFile.OMputMessage(oWatch.PRO_oRequest.OMgetRqNM().OMwriteMsg());
            }
          }
        }
      } catch (OMException e) {
        // OMException passes through unchanged, other exceptions become error 1009, and the stream
        // is closed in every case.
        throw e;
      } catch (Exception) {
        throw OMErrors.OMcreate(1009, this, "saveWatches");
      } finally {
        if (oFile != null) {
          oFile.OMcloseStream();
        }
      }
    }
  }

  /// <summary>
  /// Changes the running poll timer as well as the stored period; zero or less gives OM_PROTOCOL.
  /// </summary>
  public void setPollFreq(long lFreq) {
    if (lFreq <= 0) {
      throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "setPollFreq");
    }
    PRO_lPollFreq = lFreq;
    setTimerFreq(PRO_sPollTimer, lFreq);
  }

  public string name() {
    return PRO_sName;
  }

  /// <summary>
  /// A started, unstopped engine named feed holding 3 watches prints OmneStreamEngine[feed] (3
  /// watches) &lt;running&gt;; the null check covers an engine whose initialisation failed early.
  /// </summary>
  public override string ToString() {
    StringBuilder oBuf = new StringBuilder();
    String sState = null;
    int iSz = 0;
    
    if (!started() && !stopped()) {
      sState = "initialized";
    } else if (started() && !stopped()) {
      sState = "running";
    } else if (stopped()) {
      sState = "stopped";
    } else {
      sState = "unknown";
    }
    
    if (PRO_oWatches != null) {
      iSz = PRO_oWatches.Count;
    }
    oBuf.Append("OmneStreamEngine["+PRO_sName+"] ("+iSz+" watches) <"+sState+">");
    return oBuf.ToString();
  }
  
  /////////////////////////////////////////////
  //
  // Finalizer and private functions
  // 
  /////////////////////////////////////////////

  ~OmneStreamEngine() {
    // Runs Finalizer only when neither stop nor clean has run.
    if (!cleaned()) {
      Finalizer();
    }
  }

  /// <summary>
  /// The command word and service name go in field 0, the rule as a decimal string in field 10025.
  /// </summary>
  protected internal OMNM buildRegRq(RegInfo oRegInfo) {
    OMNM msg = new OMNM();

    msg.OMaddData(0, "register");
    msg.OMaddData(0, oRegInfo.getSrvc());
    msg.OMaddData(10025, System.Convert.ToString(oRegInfo.getRule()));
    return msg; 
  }

  protected internal OMNM buildUnregRq(RegInfo oRegInfo) {
    OMNM msg = new OMNM();

    msg.OMaddData(0, "unregister");
    msg.OMaddData(0, oRegInfo.getSrvc());
    return msg; 
  }

  /// <summary>
  /// Both hot-spare messages carry the command word in field 0 and the group in field 32756.
  /// </summary>
  protected internal OMNM buildAddHotSpareRq(string sGroup) {
    OMNM msg = new OMNM();
    
    msg.OMaddData(0, "add_hot_spare");
    msg.OMaddData(32756, sGroup);
    return msg;
  }

  protected internal OMNM buildRmvHotSpareRq(string sGroup) {
    OMNM msg = new OMNM();
    
    msg.OMaddData(0, "remove_hot_spare");
    msg.OMaddData(32756, sGroup);
    return msg;
  }

  /// <summary>
  /// Hash code and a sequence number from OMMisc joined by an underscore, so 123 and 45 give
  /// 123_45; used as the id of every request the engine creates.
  /// </summary>
  protected internal string uniqueId() {
    StringBuilder oBuf = new StringBuilder();

    oBuf.Append(Convert.ToString(this.GetHashCode()));
    oBuf.Append("_");
    oBuf.Append(Convert.ToString(OMMisc.OMnextSeqNum()));
    return oBuf.ToString();
  }
  
  /// <summary>
  /// Each step swallows its own exceptions, so a partially initialised engine with a null verse or
  /// channel still runs the remaining steps; a stopped engine, including one stopped by a name
  /// clash in init, skips all of them.
  /// </summary>
  protected internal virtual void Finalizer() {
    if (!stopped()) {
      try {
        PRO_oVerse.OMremoveObject(PRO_sName + ":OmneStreamEngine");
      } catch (Exception) {}

      try {
        PRO_oVerse.OMremoveEnc(PRO_sName + "_encyclopedia");
      } catch (Exception) {}

      try {
        // Here the call-out is closed, whereas stop returns it to the verse with OMputCallOut.
        PRO_oCallOut.OMclose();
      } catch (Exception) {}

      try {
        PRO_oChannel.clean();
      } catch (Exception) {}
  
      if (PRO_bOwn) {
        try {
          PRO_oVerse.OMshutdown();
        } catch (Exception) {}
      }
    }
  }

  protected internal virtual void initOmneStreamEngine(
           string sAdmin,
           string  sName,
           OMNEVerse oVerse,
           bool bSecure,
           bool bSecureAdmin,                      
           string sAdminSrvr,
           string sCertFile,
           string sCertName,
           string sProxyAddr,
           string sDevice,
           bool bQueued,
           int iFlowControlType,
           int iEncoding,
           long lMemThreshold 
 ) {
 

    // Exactly one of oVerse and a non-empty sAdmin is required: a verse with sAdmin "" passes, a
    // verse with sAdmin "a" gives OM_PROTOCOL, and neither gives error 11.
    if (oVerse ==  null) {
      if (sAdmin == null || sAdmin.Length == 0) {
        throw OMErrors.OMcreate(11, 
          this, "initOmneStreamEngine");
      }
    }

    if (oVerse != null && sAdmin != null && sAdmin.Length > 0) {
      throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
        this, "initOmneStreamEngine");
    }

    if (sDevice == null || sDevice.Length == 0) {
      throw OMErrors.OMcreate(11, 
        this, "initOmneStreamEngine");
    }

    if (sName == null || sName.Length == 0) {
      throw OMErrors.OMcreate(11, 
        this, "initOmneStreamEngine");
    }

    // Type 1 with a threshold of 0 throws, type 2 with 0 is accepted; the threshold is passed to
    // the generator only for type 1.
    switch (iFlowControlType) {
      case 2:
        break;
      case 1:
        if (lMemThreshold <= 0) {
          throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
            this, "initOmneStreamEngine");
        }
      break;
      default:
        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
          this, "initOmneStreamEngine");
    }

    // Tables are built before any verse or channel call.
    PRO_sDevice = sDevice;
    PRO_sName = sName;
    PRO_oSubs = new OMSubscriptions();
    PRO_oFilterSubs = new OMSubscriptions();
    PRO_oTimeOutHandler = new TimeOutHandler();
    PRO_oRqTimeOutHandler = new RqTimeOutHandler();
    PRO_oFlashHandler = new FlashHandler(this);
    PRO_oRqKeys = new ArrayList();
    PRO_oWatches = new ArrayList();
    PRO_oFilters = new ArrayList();
    PRO_oRegistrations = new Hashtable();
    PRO_oResumableRqs = new Hashtable();
    // Unlike the other tables these two are synchronized wrappers, so each single operation on
    // them is serialized even outside lock(this).
    PRO_oOtherRqs = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
    PRO_oWatchRqs = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
    PRO_oElseCounters = new ArrayList();
    PRO_oCounterCB = new ElseCounterCb();

    // Without a verse the engine creates and owns one from sAdmin, first configuring the
    // generator's admin client when sAdminSrvr is given.
    if (oVerse == null) {
      if (sAdminSrvr != null) {
        OMNEVerseGenerator.setAdminClnt(sAdminSrvr);
        OMNEVerseGenerator.openAdminClnt(true);
        OMNEVerseGenerator.encryptAdminClnt(bSecureAdmin);
      }
      PRO_oVerse = OMNEVerseGenerator.create(sAdmin);
      PRO_bOwn = true;
    } else {
      PRO_oVerse = oVerse;
      PRO_bOwn = false;
    }

    // Holding the verse lock keeps the name check and the final OMstoreObject together for engines
    // initialising under the same lock.
    lock(PRO_oVerse) {
      string sStreamEngineObj = PRO_sName + ":OmneStreamEngine";

      if (PRO_oVerse.OMfetchObject(sStreamEngineObj) != null) {
        setStopped(true); // the name is another engine's: leave its objects to it
        throw OMErrors.OMcreate(8, this, "initOmneStreamEngine");
      }

      // The engine's own encyclopedia is named after the engine and gets the two quiet-mode pages
      // before it is added to the verse.
      PRO_oEnc = new OseEnc(PRO_oVerse, PRO_sName + "_encyclopedia");
      PRO_oCallOut = PRO_oVerse.OMgetCallOut(false);
      PRO_oEnc.OMaddPackage(OSE_PREFIX);
      addClientPages(PRO_oEnc);
      PRO_oVerse.OMaddPageEnc(PRO_oEnc);
      PRO_oVerse.OMsetCaller(this);
      
      // Error 8 from OMaddPackage on the shared page and callback encyclopedias is ignored, as in
      // addIfAbsent; other codes abort initialisation.
      OMEnc oPageEnc = PRO_oVerse.OMgetPageEnc("pages_encyclopaedia");
      try {
        oPageEnc.OMaddPackage(OSE_PREFIX);
      } catch (OMException e) {
        if (e.OMgetLastError() != 8) {
          throw e;
        }
      }
      OMEnc oCallbackEnc = PRO_oVerse.OMgetCallbackEnc("callbacks_encyclopaedia");
      try {
        oCallbackEnc.OMaddPackage(OSE_PREFIX);
      } catch (OMException e) {
        if (e.OMgetLastError() != 8) {
          throw e;
        }
      }
      addCallbacks(oCallbackEnc);
      addPages(oPageEnc);

      // The channel generator is configured through static setters, so these calls and
      // createOmneChannel stay together under the verse lock; the callback names match those added
      // by addCallbacks.
      OmneChannelGenerator.setSecure(bSecure);
      OmneChannelGenerator.setOmneVerse(PRO_oVerse);
      OmneChannelGenerator.setContext(this);
      OmneChannelGenerator.setQueued(bQueued);
      OmneChannelGenerator.setServiceCB("ose_stream_callback");
      OmneChannelGenerator.setFinishOpenCB("ose_finish_open_callback");
      OmneChannelGenerator.setStartCloseCB("ose_start_close_callback");
      OmneChannelGenerator.setProxyAddr(sProxyAddr);
      if (iFlowControlType == 1) {
        OmneChannelGenerator.setFlowControl(iFlowControlType);
        OmneChannelGenerator.setQueueThreshold(lMemThreshold);
      }
      OmneChannelGenerator.setEncoding(iEncoding);
      if (sCertFile != null) {
        OmneChannelGenerator.setCertFile(sCertFile);
      }
      if (sCertName != null) {
        OmneChannelGenerator.setCertName(sCertName);
      }
      try {
        // Error 8 from the factory is re-created under this engine's name; other errors pass
        // through unchanged.
        PRO_oChannel = OmneChannelGenerator.createOmneChannel(PRO_sName, PRO_sDevice);
      } catch (OMException e) {
        if (e.OMgetLastError() == 8) {
          throw OMErrors.OMcreate(8, this, "initOmneStreamEngine");
        } else {
          throw e;
        }
      }

      // now we can do this
      PRO_oEnc.setChannel(PRO_oChannel);
      PRO_oEnc.setEngine(this);
      PRO_oChannel.setEnc(PRO_sName + "_encyclopedia");
      // The poll timer is created here but not started; setPolled starts it when the first polled
      // watch appears.
      PRO_oPolledWatches = new ArrayList();
      PRO_oCompactCB = new CompactTimerCB();
      PRO_sPollTimer = addTimer(PRO_oCompactCB, PRO_lPollFreq, this);
      // Storing the engine under its name is the last step, so the name is taken in the verse only
      // after initialisation has succeeded.
      PRO_oVerse.OMstoreObject(sStreamEngineObj, this);
      OMMisc.OMappendVersion("OmneStreamEngine",OMNESTREAMENGINE_VERSION);
    }
  }

  /// <summary>
  /// Called from every constructor's catch; rethrows the original exception after Finalizer.
  /// </summary>
  protected internal virtual void uninit(Exception oEx) {
    Finalizer(); // clean up internal
    if (oEx != null) {
      throw oEx; // throw original
    }
  }

  /// <summary>
  /// Walks all filters, detaching each from the watch and ignoring error 7, and stops once the
  /// watch's filter count reaches zero: with five filters and the watch on the first two, the loop
  /// ends after the second.
  /// </summary>
  protected internal virtual void detachFilters(WatchInfo oWatch) {

    if (oWatch.PRO_iFilters == 0) {
      return; // sanity check
    }

    FilterInfo oFinfo;
    for (int c = 0 , size = PRO_oFilters.Count; c < size; c++ ) {
      oFinfo = (FilterInfo)PRO_oFilters[c];
      try {
        oWatch.detachFilter(oFinfo);
      } catch(OMException e) {
          if (e.OMgetLastError() != 7) {
            throw e;
        }
      }
      if (oWatch.PRO_iFilters == 0) {
        return; // no reason to go further
      }
    }
  }

  /// <summary>
  /// Builds an RqInfo-based watch: update types join the subscriber list for the watch's first key
  /// array, image types get an OMRequest whose timeout is armed through PRO_oTimeOutHandler and, if
  /// activated, the call-out; sends happen only when activated at status 1.
  /// </summary>
  protected internal virtual WatchInfo configureWatch(
                             RqInfo oRqInfo,
                             string[] asKeysIn,
                             int iType,
                             WatchCb oNotify,
                             object oContext,
                             bool bFlash,
                             long lFlashInterval,
                             bool bTimeOut,
                             long lTimeOut,
                             bool bEnabled,
                             bool bPolled,
                             bool bActivated) {


    OMRequest oRqObj = null;
    WatchInfo oWatch = null;
    OMField[] aoKeys = null;
    IList oSubscribers = null;

    lock(this) {

      if (bFlash && lFlashInterval <= 0) {
        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
                                this, "addWatch");
      }
  
  
      // A timed watch needs a timeout above zero; zero or less gives OM_PROTOCOL.
      if (bTimeOut && lTimeOut <= 0) {
        throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
                                this, "addWatch");
      }

      oWatch = new WatchInfo(this, oRqInfo, asKeysIn, iType, oNotify,
                  PRO_sUpdateRq, PRO_sUpdateCancelRq, oContext,
                  bTimeOut, bFlash, lFlashInterval, bEnabled, bActivated);
      if (oWatch.getType() == WatchInfo.WATCH_UPDATES || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) {
        aoKeys = (OMField[])oWatch.PRO_oKeysList[0];
        if ((oSubscribers = (IList)PRO_oSubs.OMfind(aoKeys)) == null) {
          oSubscribers = new ArrayList();
          PRO_oSubs.OMadd(aoKeys, oSubscribers);
        }
        oSubscribers.Add(oWatch);  
      }
      if (oWatch.getType() == WatchInfo.WATCH_IMAGE || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) {
        oRqObj = new OMRequest(oWatch.buildImageRq(oRqInfo, asKeysIn), 
                       true,
                       true,
                       true,
                       uniqueId(),
                       oWatch);
        oRqObj.OMsetMaxRpCount(0);
        if (oWatch.PRO_bTimeOut) {
          oRqObj.addObserver(PRO_oTimeOutHandler);
          oRqObj.OMsetTimeOut(lTimeOut);
          oRqObj.OMstartClock();
          // The clock starts for every timed image watch, but the call-out entry is left to
          // activateWatch when the watch is not yet activated.
          if (bActivated) {
            PRO_oCallOut.OMinsert(oRqObj, oWatch, false, lTimeOut);
          }
        }
        oWatch.PRO_oRequest = oRqObj;
      }

      PRO_oWatches.Add(oWatch);
      if (bPolled) {
        setPolled(oWatch);
      }
      if (oRqObj != null) {
        PRO_oWatchRqs[oRqObj.OMgetId()] = oRqObj;
      }
      if (bFlash) {
        oWatch.PRO_oFlasher.addObserver(PRO_oFlashHandler);
      }
      if (bActivated && getConnectionStatus() == 1) {
        try {
          if (oWatch.getType() == WatchInfo.WATCH_UPDATES || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) {
            if (oSubscribers.Count == 1) {
              // 1st watch 4 token so send updates rq
              PRO_oChannel.sendRawMsg(oWatch.buildUpdatesRq());
            }
          }
          if (oWatch.getType() == WatchInfo.WATCH_IMAGE || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) {
            PRO_oChannel.sendMsg(oRqObj.OMgetRqNM());
          }
        } catch (OMException e) {
          // Failures other than 11 undo each step in turn; RemoveAt(Count - 1) finds this watch
          // because this method and the other methods here that add to subscriber lists all run
          // under lock(this).
          if (e.OMgetLastError() != 11) {
            if (bPolled) {
              setAsync(oWatch);
            }
            PRO_oWatches.Remove(oWatch);
            if (oWatch.getType() == WatchInfo.WATCH_UPDATES || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) {
              oSubscribers.RemoveAt(oSubscribers.Count - 1); // remove last (i.e. this watch)
              if (oSubscribers.Count == 0) { // no watches left
                PRO_oSubs.OMremove(aoKeys);
              }
            }
            if (oWatch.getType() == WatchInfo.WATCH_IMAGE || oWatch.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES) {
              PRO_oWatchRqs.Remove(oRqObj.OMgetId());
              if (bActivated && oWatch.PRO_bTimeOut) {
                PRO_oCallOut.OMdelete(oRqObj);
              }
            }
            if (bFlash) {
              oWatch.PRO_oFlasher.deleteObserver(PRO_oFlashHandler);
            }
            throw e;
          }
        }
      }

      PRO_lWatchesAdded++;
    }

    return oWatch;
  }

  protected internal virtual OMRequest configureRq(
        OMNM oRqMsg, 
        RqCb oNotify, 
        long lTimeOut, 
        bool bStoreMsgs,
        object oContext) {

    // Checks run before any state change: null message or callback gives 11, a negative timeout
    // OM_PROTOCOL, a status other than 1 gives 11, so requests are never held for a later open.
    if (oRqMsg == null || oNotify == null) {
      throw OMErrors.OMcreate(11, 
        this, "configureRq");
    }
    if (lTimeOut < 0) {
      throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, 
        this, "configureRq");
    }
    if (getConnectionStatus() != 1) {
      throw OMErrors.OMcreate(11, 
        this, "configureRq");
    }

    OMRequest oRq; 

    // bStoreMsgs only chooses the third OMRequest flag; the other arguments are the same.
    if (bStoreMsgs) {
      oRq = new OMRequest(oRqMsg, 
            true,
            true,
            true,
            uniqueId(),
            oContext);
    } else {
      oRq = new OMRequest(oRqMsg, 
            true,
            false,
            true,
            uniqueId(),
            oContext);
    }
            
    oRq.OMsetCbObj(oNotify);
    oRq.OMsetMaxRpCount(0);
    // A timeout of zero means no observer, no clock and no call-out entry.
    if (lTimeOut > 0) {
      oRq.addObserver(PRO_oRqTimeOutHandler);
      oRq.OMsetTimeOut(lTimeOut);
      oRq.OMstartClock();
      PRO_oCallOut.OMinsert(oRq, oNotify, false, lTimeOut);
    }

    // The request is listed before sending, and both the list entry and any call-out entry are
    // removed again if sending throws, whatever the error code.
    PRO_oOtherRqs[oRq.OMgetId()] = oRq;
    try {
      PRO_oChannel.sendMsg(oRq.OMgetRqNM());
    } catch (OMException e) {
      PRO_oOtherRqs.Remove(oRq.OMgetId());
      if (lTimeOut > 0) {
        PRO_oCallOut.OMdelete(oRq);
      }
      throw e; 
    }
    PRO_lRequestsAdded++;
    
    return oRq;
  }
 
  /// <summary>
  /// Registers the three callback names given to the channel generator in initOmneStreamEngine.
  /// </summary>
  protected internal virtual void addCallbacks(OMEnc oCallbackEnc) {
    addIfAbsent(oCallbackEnc, "ose_finish_open_callback");
    addIfAbsent(oCallbackEnc, "ose_start_close_callback");
    addIfAbsent(oCallbackEnc, "ose_stream_callback");
  }

  /// <summary>
  /// Unlike addIfAbsent, any OMException here is re-tagged with code 1011 and aborts
  /// initialisation.
  /// </summary>
  protected internal virtual void addClientPages(OseEnc oEnc) {
    try {
      oEnc.OMaddPageRef("enable_quiet_mode", "enable_quiet_mode",
                       "Input is not required", 0, false);
    } catch (OMException e) {
      throw OMErrors.OMappend(e, 1011, this, "addClientPages");
    }
    try {
      oEnc.OMaddPageRef("disable_quiet_mode", "disable_quiet_mode",
                       "Input is not required", 0, false);
    } catch (OMException e) {
      throw OMErrors.OMappend(e, 1011, this, "addClientPages");
    }
  }

  /// <summary>
  /// addIfAbsent lets initialisation continue when adding one of these pages fails with error 8.
  /// </summary>
  protected internal virtual void addPages(OMEnc oPageEnc) {
    addIfAbsent(oPageEnc, "display_streamengine_info");
    addIfAbsent(oPageEnc, "display_request_key_info");
    addIfAbsent(oPageEnc, "display_filter_info");
    addIfAbsent(oPageEnc, "display_watch_info");
    addIfAbsent(oPageEnc, "display_watch_meters");
    addIfAbsent(oPageEnc, "display_else_counters");
    addIfAbsent(oPageEnc, "reset_else_counters");
    addIfAbsent(oPageEnc, "reset_watch_meters");
    addIfAbsent(oPageEnc, "set_watch_polled");
    addIfAbsent(oPageEnc, "set_watch_async");
    addIfAbsent(oPageEnc, "set_all_watches_polled");
    addIfAbsent(oPageEnc, "set_all_watches_async");
    addIfAbsent(oPageEnc, "display_request_info");
    addIfAbsent(oPageEnc, "display_callout_info");
    addIfAbsent(oPageEnc, "enable_watch");
    addIfAbsent(oPageEnc, "disable_watch");
    addIfAbsent(oPageEnc, "enable_all_watches");
    addIfAbsent(oPageEnc, "disable_all_watches");
    addIfAbsent(oPageEnc, "activate_watch");
    addIfAbsent(oPageEnc, "activate_all_watches");
    addIfAbsent(oPageEnc, "enable_streamengine_tracing");
    addIfAbsent(oPageEnc, "enable_auto_resumption");
    addIfAbsent(oPageEnc, "disable_auto_resumption");
    addIfAbsent(oPageEnc, "display_requests_pending_resumption");
    addIfAbsent(oPageEnc, "resume_suspended_request");
    addIfAbsent(oPageEnc, "abort_suspended_request");
    addIfAbsent(oPageEnc, "save_watch_requests");
    addIfAbsent(oPageEnc, "display_subscriptions");
    addIfAbsent(oPageEnc, "display_filter_subscriptions");
  }

  protected internal void autoResumption(bool bAuto) {
    lock(this) {
      PRO_bAutoResume = bAuto;
    }
  }

  /// <summary>
  /// Ignores only error 8 from OMaddPageRef and rethrows any other code.
  /// </summary>
  protected internal void addIfAbsent(OMEnc oEnc, string sLexRef) {
    try {
      oEnc.OMaddPageRef(sLexRef);
    } catch (OMException e) {
      if (e.OMgetLastError() != 8) {
        throw e;
      }
    }
  }
 
  /// <summary>
  /// Each accessor takes PRO_oStateLock for a single read or write, so a check such as stopped() ||
  /// !started() is two separate reads.
  /// </summary>
  protected internal bool started() {
    bool bRetVal;
    lock(PRO_oStateLock) {
      bRetVal = PRO_bStarted;
    }
    return bRetVal;
  }

  protected internal bool stopped() {
    bool bRetVal;
    lock(PRO_oStateLock) {
      bRetVal = PRO_bStopped;
    }
    return bRetVal;
  }

  protected internal bool cleaned() {
    bool bRetVal;
    lock(PRO_oStateLock) {
      bRetVal = PRO_bCleaned;
    }
    return bRetVal;
  }

  protected internal void setStarted(bool bState) {
    lock(PRO_oStateLock) {
      PRO_bStarted = bState;
    }
  }

  protected internal void setStopped(bool bState) {
    lock(PRO_oStateLock) {
      PRO_bStopped = bState;
    }
  }

  protected internal void setCleaned(bool bState) {
    lock(PRO_oStateLock) {
      PRO_bCleaned = bState;
    }
  }


  /// <summary>
  /// Sets the threshold used by trace and shouldTrace without locking.
  /// </summary>
  protected internal void enableTracing(int iLevel) {
    PRO_iTraceLevel = iLevel;
  }

  /// <summary>
  /// With the default level 1000, trace(999, ...) writes nothing and trace(1000, ...) writes the
  /// text prefixed with the engine name and hash code.
  /// </summary>
  protected internal void trace(int iLevel, string sText) {
    if (iLevel >= PRO_iTraceLevel) {
      OMMisc.OMtrace("OmneStreamEngine "+PRO_sName+" <"+GetHashCode()+"> : "+sText);
    }
  }
  
  /// <summary>
  /// Same test as trace, letting a caller check the level before building the text.
  /// </summary>
  protected internal bool shouldTrace(int iLevel) {
    if (iLevel >= PRO_iTraceLevel) {
      return true;
    }
    return false;
  }
}

}
