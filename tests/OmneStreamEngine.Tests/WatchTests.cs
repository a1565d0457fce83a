/*
 * Tests the watch life cycle and engine refusals: states, connection status, and the error codes
 * for bad or repeated calls. It checks how registered services and their distribution rules answer
 * requests, and that answers return to the requesting engine by request id. Further tests cover
 * image watches and their time-outs, update delivery once per watch, selectors, expanding and
 * contracting by keys or fields, and removal that stops delivery and unsubscribes. code() returns
 * the error code from the OMException a call must throw.
 */
using System;
using com.prideren.omne.om;
using com.prideren.omne.ose;
using Xunit;

namespace OseTests {

// lifecycle, services, image, update, expand/contract and removal of watches
public class WatchTests {
  private static int code(Action oCall) {
    return Assert.Throws<OMException>(oCall).OMgetLastError();
  }

  [Fact]
  public void LifecycleOpensAndFinishOpenSendsWhatWasAddedBefore() {
    using (Net oNet = new Net()) {
      OmneStreamEngine oLate = oNet.engine("feed2");
      oLate.getEnc().OMaddPackage("OseExample");
      oLate.registerSrvc("late", "QuotePage", 1);
      OmneStreamEngine oClient = oNet.engine("client2");
      // The watch is added before start; its request waits and goes out once the engine opens.
      oClient.addWatch(oClient.addRqInfo(new int[] { 1 }, "quotes"), new string[] { "IBM" },
                       WatchInfo.WATCH_IMAGE_AND_UPDATES, oNet.PRO_oRec, null, false, true);
      Assert.Equal("OmneStreamEngine[client2] (1 watches) <initialized>", oClient.ToString());

      oClient.start();
      // The client starts before the late feed, so the request to late is sent only after late is
      // registered.
      oLate.start();
      // Status 1 while running, 2 after stop.
      Assert.Equal(1, oClient.getConnectionStatus());
      Assert.Equal("OmneStreamEngine[client2] (1 watches) <running>", oClient.ToString());
      Assert.True(oNet.PRO_oRec.waitFor(1, 1, "IBM"));
      oNet.publish("IBM", "99");
      Assert.True(oNet.PRO_oRec.waitFor(2, 1, "IBM"));
      OMNM oRq = Net.rq("late");
      oRq.OMaddData(1, "AA");
      oClient.addRq(oRq, oNet.PRO_oRec, null);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 1, "AA"));

      oClient.stop();
      Assert.Equal(2, oClient.getConnectionStatus());
      Assert.Equal("OmneStreamEngine[client2] (1 watches) <stopped>", oClient.ToString());
      // A second stop fails with code 8.
      Assert.Equal(8, code(() => oClient.stop()));
      oClient.clean();
    }
  }

  [Fact]
  public void EngineRefusals() {
    using (Net oNet = new Net()) {
      // An empty device name fails with code 11, and so does an empty first argument in the other
      // constructor.
      Assert.Equal(11, code(() => new OmneStreamEngine(oNet.PRO_oVerse, "x", "")));
      Assert.Equal(11, code(() => new OmneStreamEngine("", "x", oNet.PRO_sDevice)));
      // The client from Net is already started, so a second start fails with code 8.
      Assert.Equal(8, code(() => oNet.PRO_oClient.start()));
      // Field 32760 cannot be a request key; code 6.
      Assert.Equal(6, code(() => oNet.PRO_oClient.addRqInfo(new int[] { 32760 }, "quotes")));
      Assert.Equal(6, code(() => oNet.watch("IBM", 7)));
      // This flag combination is refused with code 6.
      Assert.Equal(6, code(() => oNet.PRO_oClient.addWatch(new int[] { 1 }, new string[] { "A" }, oNet.PRO_oRec, null, true, 0, true, false, true, false)));
      WatchInfo oWatch = oNet.watch("IBM", WatchInfo.WATCH_IMAGE_AND_UPDATES);
      // Expanding by a key the watch already holds fails with code 8; contracting by one it lacks
      // fails with code 7.
      Assert.Equal(8, code(() => oNet.PRO_oClient.expandWatch(oWatch, new string[] { "IBM" })));
      Assert.Equal(7, code(() => oNet.PRO_oClient.contractWatch(oWatch, new string[] { "MSFT" })));
      oNet.PRO_oClient.removeWatch(oWatch);
      // Removing an already removed watch fails with code 7.
      Assert.Equal(7, code(() => oNet.PRO_oClient.removeWatch(oWatch)));
      // The name client is taken on this verse, so code 8.
      Assert.Equal(8, code(() => new OmneStreamEngine(oNet.PRO_oVerse, "client", oNet.PRO_sDevice)));
      // An engine built and cleaned inside a lambda is left unreferenced; after clean the name can
      // be used again.
      new Action(() => new OmneStreamEngine(oNet.PRO_oVerse, "again", oNet.PRO_sDevice).clean())();
      oNet.engine("again");
      // After a forced collection and finalizers, both live engines must still be listed.
      GC.Collect();
      GC.WaitForPendingFinalizers();
      Assert.Contains("Name : client", oNet.page("display_streamengine_info MNM_OMNESTREAMENGINE_NAME 1 client"));
      Assert.Contains("Name : again", oNet.page("display_streamengine_info MNM_OMNESTREAMENGINE_NAME 1 again"));
    }
  }

  [Fact]
  public void ServicesAreAnsweredByTheirPages() {
    using (Net oNet = new Net()) {
      oNet.PRO_oFeed.registerSrvc("desc", "OseStdPage", 1);
      // The ping answer echoes the service in field 32761.
      oNet.PRO_oFeed.registerSrvc("ping", "ok", 1);
      OMNM oQuote = Net.rq("quotes");
      oQuote.OMaddData(1, "IBM");
      oNet.PRO_oClient.addRq(oQuote, oNet.PRO_oRec, null);
      oNet.PRO_oClient.addRq(Net.rq("desc"), oNet.PRO_oRec, null);
      oNet.PRO_oClient.addRq(Net.rq("ping"), oNet.PRO_oRec, null);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 3));
      string sAll = string.Join("|", oNet.PRO_oRec.PRO_oCalls.ConvertAll(c => c.Value.ToString()));
      Assert.Contains("1 1 IBM 2 1 116.00", sAll);
      Assert.Contains("OmneChannel[feed] device " + oNet.PRO_sDevice, sAll);
      Assert.Contains("OmneStreamEngine : OmneStreamEngine[feed]", sAll);
      Assert.Contains("32761 1 ping", sAll);

      oNet.PRO_oFeed.unregisterSrvc("ping");
      // Once unregistered, ping has no server, so the request times out after 300 ms.
      oNet.PRO_oClient.addRq(Net.rq("ping"), oNet.PRO_oRec, 300, null);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ_TIMEOUT, 1));
      // Unregistering ping again fails with code 7.
      Assert.Equal(7, code(() => oNet.PRO_oFeed.unregisterSrvc("ping")));
    }
  }

  [Theory]
  [InlineData(1, 2)]
  [InlineData(2, 1)]
  [InlineData(3, 2)]
  public void RulesSpreadRequestsOverRegistrants(int iRule, int iAnswersEach) {
    using (Net oNet = new Net()) {
      foreach (string sName in new string[] { "feed", "feed2" }) {
        OmneStreamEngine oFeed = sName == "feed" ? oNet.PRO_oFeed : oNet.engine(sName);
        // Both feeds register desc under the same rule.
        oFeed.registerSrvc("desc", "OseStdPage", iRule);
        if (oFeed != oNet.PRO_oFeed) {
          oFeed.start();
        }
      }
      Rec oStored = new Rec();
      oNet.PRO_oClient.addRqDontStore(Net.rq("desc"), oNet.PRO_oRec, null);
      oNet.PRO_oClient.addRqDontStore(Net.rq("desc"), oNet.PRO_oRec, null);
      oNet.PRO_oClient.addRq(Net.rq("desc"), oStored, null);
      // Two unstored requests: rules 1 and 3 bring an answer from each feed, 4 in all, while rule
      // 2 sends each request to one feed, 2 in all. Either way both feeds must answer.
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 2 * iAnswersEach));
      Assert.True(oStored.waitFor(Rec.RQ, 1));
      string sAll = string.Join("|", oNet.PRO_oRec.PRO_oCalls.ConvertAll(c => c.Value.ToString()));
      Assert.Equal(2 * iAnswersEach, oNet.PRO_oRec.count(Rec.RQ));
      Assert.Contains("OmneChannel[feed]", sAll);
      Assert.Contains("OmneChannel[feed2]", sAll);
      // The stored request gets exactly one answer, and its field 32765 holds 1.
      Assert.Equal("1", oStored.last(Rec.RQ).OMgetDataString(32765, 0));
      Assert.Equal(1, oStored.count(Rec.RQ));
    }
  }

  [Fact]
  public void AnswersGoBackToTheRequesterByKey() {
    using (Net oNet = new Net()) {
      OmneStreamEngine oOther = oNet.engine("client2");
      oOther.start();
      Rec oOtherRec = new Rec();
      OMNM oQuote = Net.rq("quotes");
      oQuote.OMaddData(1, "IBM");
      OMRequest oMine = oNet.PRO_oClient.addRq(oQuote, oNet.PRO_oRec, null);
      // The same message object is requested from two engines; each answer's field 32760 must
      // equal its own requester's request id.
      OMRequest oTheirs = oOther.addRq(oQuote, oOtherRec, null);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 1) && oOtherRec.waitFor(Rec.RQ, 1));
      Assert.Equal(oMine.OMgetId(), oNet.PRO_oRec.last(Rec.RQ).OMgetDataString(32760, 0));
      Assert.Equal(oTheirs.OMgetId(), oOtherRec.last(Rec.RQ).OMgetDataString(32760, 0));
    }
  }

  [Fact]
  public void ImageWatchGetsTheAnswerOrTimesOut() {
    using (Net oNet = new Net()) {
      // With interest in field 2, the request message carries field 2 exactly once.
      oNet.PRO_oQuotes.setInterestFields(new int[] { 2 }, new string[] { null });
      WatchInfo oWatch = oNet.watch("IBM", WatchInfo.WATCH_IMAGE);
      Assert.True(oNet.PRO_oRec.waitFor(1, 1, "IBM"));
      Assert.Equal("116.00", oNet.PRO_oRec.last(1).OMgetDataString(2, 0));
      Assert.Equal(1, oWatch.getRqObj().OMgetRqNM().OMgetFieldCount(2));
      // Refreshing resends the image request, giving a second IBM image.
      oNet.PRO_oClient.refreshImage(oWatch, false);
      Assert.True(oNet.PRO_oRec.waitFor(1, 2, "IBM"));

      RqInfo oNobody = oNet.PRO_oClient.addRqInfo(new int[] { 1 }, "nobody");
      // Image watch on an unserved service with a 300 ms timeout; it ends with a type 3 callback
      // and a null message.
      oNet.PRO_oClient.addWatch(oNobody, new string[] { "X" }, WatchInfo.WATCH_IMAGE, oNet.PRO_oRec, null, false, 1, true, 300, true, false, true);
      Assert.True(oNet.PRO_oRec.waitFor(3, 1));
      Assert.Null(oNet.PRO_oRec.last(3));
      // The timed-out watch adds no image, so the count stays at 2.
      Assert.Equal(2, oNet.PRO_oRec.count(1));
    }
  }

  [Fact]
  public void UpdatesReachMatchingWatchesOnceEach() {
    using (Net oNet = new Net()) {
      Rec oAll = new Rec();
      oNet.watch("IBM", WatchInfo.WATCH_UPDATES);
      oNet.PRO_oClient.addWatch(new int[] { 1 }, new string[] { null }, oAll, null, false);
      oNet.publish("IBM", "1");
      oNet.publish("MSFT", "2");
      oNet.publish("IBM", "3");
      // The IBM watch gets both IBM updates and no MSFT, while the wildcard watch gets all three.
      Assert.True(oNet.PRO_oRec.waitFor(2, 2, "IBM") && oAll.waitFor(2, 3));
      Assert.Equal(0, oNet.PRO_oRec.count(2, "MSFT"));
      Assert.Equal(2, oNet.PRO_oRec.count(2));
    }
  }

  [Fact]
  public void AWatchMatchedTwiceByOneMessageIsCalledOnce() {
    using (Net oNet = new Net()) {
      WatchInfo oWatch = oNet.PRO_oClient.addWatch(new int[] { 1 }, new string[] { "IBM" }, oNet.PRO_oRec, null, false);
      // After the expansion the watch matches key IBM or any field 2, and the IBM message matches
      // both.
      oNet.PRO_oClient.expandWatch(oWatch, new int[] { 2 }, new string[] { null });
      oNet.publish("IBM", "1");
      oNet.publish("MSFT", "2");
      Assert.True(oNet.PRO_oRec.waitFor(2, 2));
      // The second entry being MSFT shows the IBM message produced only one call.
      Assert.Equal("MSFT", oNet.PRO_oRec.PRO_oCalls[1].Value.OMgetDataString(1, 0));
    }
  }

  [Fact]
  public void SelectorsNarrowTheSubscription() {
    using (Net oNet = new Net()) {
      RqInfo oNyse = oNet.PRO_oClient.addRqInfo(new int[] { 1 }, "quotes");
      oNyse.setSelectors(new int[] { 3 }, new string[] { "NYSE" });
      oNet.PRO_oClient.addWatch(oNyse, new string[] { "IBM" }, WatchInfo.WATCH_UPDATES, oNet.PRO_oRec, null, false, true);
      // The LSE update fails the NYSE selector on field 3, so the first call must be the NYSE one.
      oNet.publish("IBM", "LSE", 3);
      oNet.publish("IBM", "NYSE", 3);
      Assert.True(oNet.PRO_oRec.waitFor(2, 1));
      Assert.Equal("NYSE", oNet.PRO_oRec.PRO_oCalls[0].Value.OMgetDataString(3, 0));
    }
  }

  [Fact]
  public void ExpandAndContractByKeysAndByFields() {
    using (Net oNet = new Net()) {
      WatchInfo oWatch = oNet.watch("IBM", WatchInfo.WATCH_IMAGE_AND_UPDATES);
      Assert.True(oNet.PRO_oRec.waitFor(1, 1, "IBM"));
      oNet.PRO_oClient.expandWatch(oWatch, new string[] { "MSFT" });
      Assert.True(oNet.PRO_oRec.waitFor(1, 1, "MSFT"));
      // After contracting, only MSFT updates reach the watch.
      oNet.PRO_oClient.contractWatch(oWatch, new string[] { "IBM" });
      oNet.publish("IBM", "1");
      oNet.publish("MSFT", "2");
      Assert.True(oNet.PRO_oRec.waitFor(2, 1, "MSFT"));
      Assert.Equal(0, oNet.PRO_oRec.count(2, "IBM"));

      Rec oFields = new Rec();
      WatchInfo oSub = oNet.PRO_oClient.addWatch(new int[] { 1 }, new string[] { "AAA" }, oFields, null, false);
      oNet.PRO_oClient.expandWatch(oSub, new int[] { 1 }, new string[] { "BBB" });
      oNet.publish("BBB", "1");
      Assert.True(oFields.waitFor(2, 1, "BBB"));
      oNet.PRO_oClient.contractWatch(oSub, new int[] { 1 }, new string[] { "AAA" });
      // Contracting by a field set the watch does not hold, or by an empty one, fails with code 7.
      Assert.Equal(7, code(() => oNet.PRO_oClient.contractWatch(oSub, new int[] { 1, 2 }, new string[] { "BBB", "1" })));
      Assert.Equal(7, code(() => oNet.PRO_oClient.contractWatch(oSub, new int[0], new string[0])));
      oNet.publish("AAA", "2");
      oNet.publish("BBB", "3");
      Assert.True(oFields.waitFor(2, 2, "BBB"));
      // AAA was contracted away, so only BBB updates arrive.
      Assert.Equal(0, oFields.count(2, "AAA"));
    }
  }

  [Fact]
  public void RemovedWatchesAreNotCalledAndTheLastUnsubscribes() {
    using (Net oNet = new Net()) {
      // The counter sees each field-1 message that reaches the client.
      ElseCounter oArrived = oNet.PRO_oClient.addElseCounter(new int[] { 1 }, new string[] { null });
      Rec oFirst = new Rec();
      WatchInfo oA = oNet.PRO_oClient.addWatch(oNet.PRO_oQuotes, new string[] { "IBM" }, WatchInfo.WATCH_UPDATES, oFirst, null, false, true);
      WatchInfo oB = oNet.watch("IBM", WatchInfo.WATCH_UPDATES);
      oNet.watch("MSFT", WatchInfo.WATCH_UPDATES);
      oNet.PRO_oClient.removeWatch(oA);
      oNet.publish("IBM", "1");
      // oA was removed, so its callback is never called; oB still receives IBM 1.
      Assert.True(oNet.PRO_oRec.waitFor(2, 1, "IBM"));
      oNet.PRO_oClient.removeWatch(oB);
      oNet.publish("IBM", "2");
      oNet.publish("MSFT", "3");
      Assert.True(oNet.PRO_oRec.waitFor(2, 1, "MSFT"));
      Assert.Equal(0, oFirst.count(2));
      // Two arrivals, IBM 1 and MSFT 3: removing the last IBM watch means IBM 2 never reached the
      // client.
      Assert.Equal(2, oArrived.messages());

      oNet.PRO_oClient.removeAllWatches();
      oNet.publish("MSFT", "4");
      OMNM oEnd = new OMNM();
      oEnd.OMaddData(1, "END");
      // END, sent to the client itself, raises the counter to 3, while MSFT 4 must not add a
      // second MSFT call.
      oNet.PRO_oClient.sendSelf(oEnd.OMwriteMsg());
      Assert.True(Net.until(() => oArrived.messages() == 3));
      Assert.Equal(1, oNet.PRO_oRec.count(2, "MSFT"));
      // One entry remains in the watch list after removeAllWatches.
      Assert.Equal(1, oNet.PRO_oClient.getWatchList().Count);
    }
  }
}

}
