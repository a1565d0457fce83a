/*
 * Tests the engine-wide features around watches: hot-spare groups and quiet mode, raw and
 * self-sent messages, dropped input, timers and posted events. It also covers saving watch
 * requests to a file, admin console displays, channel settings read back through a describing
 * service, and console dumps. Each test builds its own Net, so feed, client and any extra engines
 * are stopped when it ends. Admin commands are sent as text lines through Net.page, with CLIENT
 * selecting the client engine.
 */
using System;
using System.IO;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using Xunit;

namespace OseTests {

// hot spare, messages, timers and events, saved watch requests, displays, channel settings, dumps
public class HostTests {
  /// <summary>
  /// Admin parameter that names the engine a console command acts on.
  /// </summary>
  private const string CLIENT = " MNM_OMNESTREAMENGINE_NAME 1 client";

  // holds the channel's thread in its first callback until opened
  private class Gate : WatchCb {
    /// <summary>
    /// Starts closed; the test opens it once the input it wants dropped has been queued.
    /// </summary>
    public ManualResetEventSlim PRO_oOpen = new ManualResetEventSlim(false);
    public Rec PRO_oRec = new Rec();

    public void notify(OMNM oNM, int iType, WatchInfo oWatch, object oContext) {
      PRO_oRec.notify(oNM, iType, oWatch, oContext);
      // Blocks the delivering thread for up to 5 s, so messages that arrive meanwhile pile up
      // behind it.
      PRO_oOpen.Wait(5000);
    }
  }

  /// <summary>
  /// Has no members; the settings test only needs listener objects to register.
  /// </summary>
  private class Listener : OMConnectionListener, HeartbeatListener {
  }

  [Fact]
  public void HotSpareStandbyIsQuietUntilTheActiveLeaves() {
    using (Net oNet = new Net()) {
      OmneStreamEngine oSpare = oNet.engine("spare");
      Rec oSpareCmds = new Rec(), oLastCmds = new Rec();
      oSpare.setCmdListener(oSpareCmds);
      oNet.PRO_oFeed.registerHotSpare("grp");
      oSpare.registerHotSpare("grp");
      // A second registration of the same engine in the group fails with code 9.
      Assert.Equal(9, Assert.Throws<OMException>(() => oSpare.registerHotSpare("grp")).OMgetLastError());
      oSpare.start();
      // The spare joins a group where the feed is already active, so it receives the command to
      // enter quiet mode.
      Assert.True(oSpareCmds.waitFor(Rec.CMD + OmneStreamEngine.ENABLE_QUIET_MODE, 1));
      Assert.True(oSpare.inQuietMode());
      Assert.False(oNet.PRO_oFeed.inQuietMode());
      oNet.PRO_oFeed.unregisterHotSpare();
      // Once the feed leaves the group, the spare is told to leave quiet mode and becomes the
      // active one.
      Assert.True(oSpareCmds.waitFor(Rec.CMD + OmneStreamEngine.DISABLE_QUIET_MODE, 1));
      Assert.False(oSpare.inQuietMode());

      oNet.PRO_oClient.setCmdListener(oLastCmds);
      oNet.PRO_oClient.registerHotSpare("grp");
      // The client joins while the spare is active and receives command 1. Stopping the spare then
      // brings command 2, and the client is not left quiet.
      Assert.True(oLastCmds.waitFor(Rec.CMD + 1, 1));
      oSpare.stop();
      Assert.True(oLastCmds.waitFor(Rec.CMD + 2, 1));
      Assert.False(oNet.PRO_oClient.inQuietMode());
    }
  }

  [Fact]
  public void MessagesReachSubscribersOrTheEngineItselfAndDroppedInputIsLost() {
    using (Net oNet = new Net()) {
      Gate oGate = new Gate();
      // Wildcard watch on field 1, so every message with a key reaches the gate.
      oNet.PRO_oClient.addWatch(new int[] { 1 }, new string[] { null }, oGate, null, false);
      OMNM oA = new OMNM(), oB = new OMNM();
      oA.OMaddData(1, "A");
      oB.OMaddData(1, "B");
      OMMessage oRaw = oA.OMwriteMsg();
      // A and B travel as one raw message and are split on arrival.
      oRaw.OMappendMsg(oB.OMwriteMsg());
      oNet.PRO_oFeed.sendRawMsg(oRaw);
      // After A is delivered, the channel thread is held inside the gate's callback.
      Assert.True(oGate.PRO_oRec.waitFor(2, 1, "A"));
      oNet.publish("C", "1");
      // C is published while the thread is held; the drop discards everything still queued, B and
      // C included.
      oNet.PRO_oClient.dropQueue();
      oGate.PRO_oOpen.Set();
      OMNM oSelf = new OMNM();
      oSelf.OMaddData(1, "SELF");
      // A message sent to itself after the drop is still delivered.
      oNet.PRO_oClient.sendSelf(oSelf.OMwriteMsg());
      Assert.True(oGate.PRO_oRec.waitFor(2, 1, "SELF"));
      // Exactly A and SELF must have been seen, in that order, which proves the queued B and C
      // were lost.
      Assert.Equal(new string[] { "A", "SELF" }, oGate.PRO_oRec.PRO_oCalls.ConvertAll(c => c.Value.OMgetDataString(1, 0)).ToArray());
      // An engine that was never started refuses to send with code 11.
      Assert.Equal(11, Assert.Throws<OMException>(() => oNet.engine("client2").sendMsg(oSelf)).OMgetLastError());
    }
  }

  [Fact]
  public void TimersTickUntilStoppedAndEventsRunOnceUnlessCancelled() {
    using (Net oNet = new Net()) {
      OmneStreamEngine oClient = oNet.PRO_oClient;
      Rec oTicks = new Rec(), oEvent = new Rec(), oCancelled = new Rec();
      string sTimer = oClient.addTimer(oTicks, 30, null);
      oClient.startTimer(sTimer);
      // The frequency changes from 30 ms to 20 ms while the timer runs; at least three ticks must
      // follow.
      oClient.setTimerFreq(sTimer, 20);
      Assert.True(oTicks.waitFor(Rec.TIMER, 3));
      oClient.stopTimer(sTimer);
      // The event is cancelled before its 50 ms delay, so oCancelled must never be called.
      oClient.cancelEvent(oClient.postEvent(oCancelled, 50, null));
      oClient.postEvent(oEvent, 100, null);
      Assert.True(oEvent.waitFor(Rec.TIMER, 1));
      // Tick count taken after stopTimer; it must stay the same while the events run.
      int iTicks = oTicks.count(Rec.TIMER);
      // The extra true posts an async event. Once it has fired, its id is unknown, so cancelling
      // it fails with code 7.
      string sAsync = oClient.postEvent(oEvent, 200, true, null);
      Assert.True(oEvent.waitFor(Rec.TIMER, 2));
      Assert.Equal(0, oCancelled.count(Rec.TIMER));
      Assert.Equal(iTicks, oTicks.count(Rec.TIMER));
      Assert.Equal(7, Assert.Throws<OMException>(() => oClient.cancelEvent(sAsync)).OMgetLastError());
      oClient.removeTimer(sTimer);
      // Starting a removed timer also fails with code 7.
      Assert.Equal(7, Assert.Throws<OMException>(() => oClient.startTimer(sTimer)).OMgetLastError());
    }
  }

  [Theory]
  [InlineData("image", new string[] { "1 1 IBM 0 1 quotes", "1 1 MSFT 0 1 quotes" })]
  [InlineData("updates", new string[] { "1 1 IBM 0 1 subscribe", "32762 1 2 0 1 subscribe" })]
  [InlineData("both", new string[] { "1 1 IBM 0 1 quotes", "1 1 IBM 0 1 subscribe", "1 1 MSFT 0 1 quotes", "32762 1 2 0 1 subscribe" })]
  public void SavedWatchRequestsFollowTheTypeAsked(string sType, string[] asLines) {
    using (Net oNet = new Net()) {
      string sFile = Path.GetTempFileName();
      // The registrations are an IBM image-and-updates watch, an MSFT image watch, a wildcard
      // field-2 watch, a field-3 else counter and an AAA watch with extra flags. Only the first
      // three appear in any expected file.
      oNet.watch("IBM", WatchInfo.WATCH_IMAGE_AND_UPDATES);
      oNet.watch("MSFT", WatchInfo.WATCH_IMAGE);
      oNet.PRO_oClient.addWatch(new int[] { 2 }, new string[] { null }, oNet.PRO_oRec, null, false);
      oNet.PRO_oClient.addElseCounter(new int[] { 3 }, new string[] { null });
      oNet.PRO_oClient.addWatch(oNet.PRO_oQuotes, new string[] { "AAA" }, 3, oNet.PRO_oRec, null, false, 1, false, 0, true, false, false);
      oNet.page("save_watch_requests" + CLIENT + " MNM_FILE_NAME 1 " + sFile + " MNM_GENERIC_PARAMETER 1 " + sType);
      // Field 32760 holds the request id, which changes per run, so it is stripped. The lines are
      // sorted ordinally because their order in the file is not asserted.
      string[] asSaved = Array.ConvertAll(File.ReadAllLines(sFile), l => System.Text.RegularExpressions.Regex.Replace(l, " 32760 1 \\S+", ""));
      Array.Sort(asSaved, StringComparer.Ordinal);
      Assert.Equal(asLines, asSaved);
      File.Delete(sFile);
      // A second save, with type all, must report error 6.
      Assert.Contains("error 6", oNet.page("save_watch_requests" + CLIENT + " MNM_FILE_NAME 1 " + sFile + " MNM_GENERIC_PARAMETER 1 all"));
    }
  }

  [Fact]
  public void AdminDisplaysShowTheEngineState() {
    using (Net oNet = new Net()) {
      oNet.watch("IBM", WatchInfo.WATCH_IMAGE_AND_UPDATES);
      oNet.watch("MSFT", WatchInfo.WATCH_IMAGE_AND_UPDATES);
      // Both image answers must arrive before the displays are read.
      Assert.True(oNet.PRO_oRec.waitFor(1, 2));
      oNet.page("enable_streamengine_tracing" + CLIENT + " MNM_GENERIC_PARAMETER 1 20");
      string sInfo = oNet.page("display_streamengine_info" + CLIENT);
      Assert.Contains("Name : client", sInfo);
      Assert.Contains("Channel State : open", sInfo);
      Assert.Contains("Current Watches :            2", sInfo);
      Assert.Contains("Trace level :           20", sInfo);
      Assert.Contains("Request Name : quotes", oNet.page("display_request_key_info" + CLIENT));
      // Index 1 with the full report selects MSFT, the second watch added; the default display
      // shows IBM.
      string sWatch = oNet.page("display_watch_info" + CLIENT + " MNM_INDEX_FIELD 1 1 MNM_REPORT_TYPE 1 all");
      Assert.StartsWith("Watch #1 ", sWatch);
      Assert.Contains("Keys : 1 1 MSFT", sWatch);
      Assert.Contains("State : done", sWatch);
      Assert.Contains("Keys : 1 1 IBM", oNet.page("display_watch_info" + CLIENT));
      Assert.Contains("1 1 MSFT : 1 entries", oNet.page("display_subscriptions" + CLIENT));
      Assert.Contains("reset_watch_meters: done", oNet.page("reset_watch_meters" + CLIENT));
      // The meter row expected right after the reset.
      Assert.Contains("      0   async     yes          0             0", oNet.page("display_watch_meters" + CLIENT));
    }
  }

  [Fact]
  public void ChannelSettingsAreKeptAndTakeEffect() {
    using (Net oNet = new Net()) {
      OmneStreamEngine oFeed = oNet.PRO_oFeed, oClient = oNet.PRO_oClient;
      string sOther = "other_" + oNet.PRO_sDevice;
      // desc is answered by OseStdPage; its answer text describes the feed's channel settings,
      // which the test reads back.
      oFeed.registerSrvc("desc", "OseStdPage", 1);
      oFeed.addDevice(sOther);
      oFeed.setCertName("cert1");
      oFeed.addAdminPage("p1");
      oFeed.replaceAdminPage("p1", "p2");
      oFeed.enableHeartbeat(new Listener(), 500);
      oFeed.setConnectionListener(new Listener());
      oClient.addRq(Net.rq("desc"), oNet.PRO_oRec, null);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 1));
      // The description must show the added device, the certificate name, the admin page after
      // replacement, the heartbeat period and that a listener is set.
      Assert.Contains("device " + oNet.PRO_sDevice + " (added: " + sOther + ") <open>, cert name cert1, admin pages [p2], heartbeat 500 ms, connection listener set",
                      oNet.PRO_oRec.last(Rec.RQ).ToString());
      Assert.Equal("cert1", oFeed.getCertName());
      oFeed.removeDevice(sOther);
      oFeed.disableHeartbeat();
      oClient.addRq(Net.rq("desc"), oNet.PRO_oRec, null);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 2));
      // After removing the device and turning off the heartbeat, both changes show in a fresh
      // answer.
      Assert.Contains("device " + oNet.PRO_sDevice + " <open>, cert name cert1, admin pages [p2], heartbeat off", oNet.PRO_oRec.last(Rec.RQ).ToString());

      oClient.setUpdateRq("my_subscribe");
      oClient.setUpdateCancelRq("my_unsubscribe");
      oClient.setTimeOut(200);
      oClient.setFlashInterval(100);
      // Flashing watch on a service no engine serves, so it times out after the 200 ms set above.
      oClient.addWatch(oClient.addRqInfo(new int[] { 1 }, "nobody"), new string[] { "X" }, 3, oNet.PRO_oRec, null, true, true);
      // The display lists the update and cancel request names set above.
      Assert.Contains("Update rq : my_subscribe\nUpdate cancel rq : my_unsubscribe", oNet.page("display_watch_info" + CLIENT));
      Assert.True(oNet.PRO_oRec.waitFor(OmneStreamEngine.TIMEOUT_CB, 1, null, 2000));
      OMNM oX = new OMNM();
      oX.OMaddData(1, "X");
      // X sent to itself matches the flashing watch; the flash ends after the 100 ms interval with
      // FLASH_OFF_CB.
      oClient.sendSelf(oX.OMwriteMsg());
      Assert.True(oNet.PRO_oRec.waitFor(OmneStreamEngine.FLASH_OFF_CB, 1, null, 1000));
    }
  }

  [Fact]
  public void DumpsPrintWhatTheEngineHolds() {
    using (Net oNet = new Net()) {
      WatchInfo oWatch = oNet.watch("IBM", WatchInfo.WATCH_IMAGE_AND_UPDATES);
      FilterInfo oFilter = oNet.PRO_oClient.addFilter();
      oFilter.add(new int[] { 1 }, new string[] { "MSFT" });
      oWatch.attachFilter(oFilter);
      TextWriter oOut = Console.Out;
      StringWriter oDump = new StringWriter();
      // The dumps print to Console.Out, so it is redirected and then restored in finally even if a
      // dump throws.
      Console.SetOut(oDump);
      try {
        oNet.PRO_oClient.dumpSubscriptions();
        oNet.PRO_oClient.dumpFilterSubscriptions();
        oNet.PRO_oClient.dumpSubscriptionMeters();
        oNet.PRO_oClient.dumpCallOut();
        oNet.PRO_oQuotes.OMdump();
        oFilter.OMdump();
        oWatch.dump(true);
      } finally {
        Console.SetOut(oOut);
      }
      string sDump = oDump.ToString();
      // The MSFT entries come from the filter attached to the IBM watch.
      foreach (string sPart in new string[] { "1 1 IBM : 1 entries", "1 1 MSFT : 1 entries", "   additions : 1", "CallOut entries : ",
                                              "Request Name : quotes", "Associated Watches : 1", "Filter Keys : 1 1 MSFT", "Request : 1 1 IBM 0 1 quotes" }) {
        Assert.Contains(sPart, sDump);
      }
    }
  }
}

}
