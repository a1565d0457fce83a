/*
 * Drives the stream engine's client controls through xUnit facts, each inside a Net that is
 * disposed when the fact ends. Most controls are reached two ways, as admin page text with CLIENT
 * appended and as direct client calls, and the results are read from the watch objects, from the
 * recorder's callback kinds and counts, and from the page text. Error numbers are checked through
 * OMException.OMgetLastError. Asynchronous results are awaited with Net.until and waitFor, and
 * each of their bool results is asserted.
 */
using System;
using System.Collections;
using System.Reflection;
using com.prideren.omne.om;
using com.prideren.omne.ose;
using Xunit;

namespace OseTests {

// enable/activate, polled and merged watches, flash, filters, else counters, watch finder
public class ControlTests {
  /// <summary>
  /// Appended to every page command; the leading space keeps it apart from the command word, and it
  /// passes the name client in the MNM_OMNESTREAMENGINE_NAME field.
  /// </summary>
  private const string CLIENT = " MNM_OMNESTREAMENGINE_NAME 1 client";

  [Fact]
  public void DisabledWatchesCountIgnoredAndActivationSendsTheRequests() {
    using (Net oNet = new Net()) {
      WatchInfo oIbm = oNet.watch("IBM", WatchInfo.WATCH_UPDATES);
      // This watch must not be active yet: no kind-1 call for MSFT may arrive until activate_watch
      // with index 1 is sent.
      WatchInfo oLater = oNet.PRO_oClient.addWatch(oNet.PRO_oQuotes, new string[] { "MSFT" }, WatchInfo.WATCH_IMAGE_AND_UPDATES,
                                                    oNet.PRO_oRec, null, false, 1, true, 4000, true, false, false);
      // MNM_INDEX_FIELD counts watches in the order they were added, so index 0 is oIbm and index
      // 1 is oLater.
      oNet.page("disable_watch" + CLIENT + " MNM_INDEX_FIELD 1 0");
      Assert.False(oIbm.isEnabled());
      oNet.publish("IBM", "1");
      // An update to a disabled watch is counted as ignored and not delivered.
      Assert.True(Net.until(() => oIbm.getIgnoredCount() == 1));
      // Only two watches exist, so index 5 gets error 6 in the page text.
      Assert.Contains("error 6", oNet.page("enable_watch" + CLIENT + " MNM_INDEX_FIELD 1 5"));
      oNet.page("enable_watch" + CLIENT + " MNM_INDEX_FIELD 1 0");
      oNet.publish("IBM", "2");
      Assert.True(oNet.PRO_oRec.waitFor(2, 1, "IBM"));
      Assert.Equal("2", oNet.PRO_oRec.last(2).OMgetDataString(2, 0));

      oNet.page("disable_all_watches" + CLIENT);
      Assert.False(oIbm.isEnabled() || oLater.isEnabled());
      oNet.page("enable_all_watches" + CLIENT);
      Assert.True(oIbm.isEnabled() && oLater.isEnabled());
      // enableAllWatches also turns on a watch that was disabled on its own, and disableAllWatches
      // also turns off a watch that was left enabled.
      oNet.PRO_oClient.disableWatch(oLater);
      oNet.PRO_oClient.enableAllWatches();
      Assert.True(oLater.isEnabled());
      oNet.PRO_oClient.disableWatch(oIbm);
      oNet.PRO_oClient.disableAllWatches();
      Assert.False(oLater.isEnabled());
      // Both watches are left enabled for the activation checks.
      oNet.PRO_oClient.enableAllWatches();

      Assert.Equal(0, oNet.PRO_oRec.count(1, "MSFT"));
      oNet.page("activate_watch" + CLIENT + " MNM_INDEX_FIELD 1 1");
      Assert.True(oNet.PRO_oRec.waitFor(1, 1, "MSFT"));
      oNet.publish("MSFT", "3");
      Assert.True(oNet.PRO_oRec.waitFor(2, 1, "MSFT"));
      // oLater was already activated through the page, so activating it again throws error 8.
      Assert.Equal(8, Assert.Throws<OMException>(() => oNet.PRO_oClient.activateWatch(oLater)).OMgetLastError());
      // AAA is added with watch type 1 and the same inactive settings, so its first kind-1 call
      // shows that activate_all_watches reached it.
      oNet.PRO_oClient.addWatch(oNet.PRO_oQuotes, new string[] { "AAA" }, 1, oNet.PRO_oRec, null, false, 1, true, 4000, true, false, false);
      oNet.page("activate_all_watches" + CLIENT);
      Assert.True(oNet.PRO_oRec.waitFor(1, 1, "AAA"));
    }
  }

  [Fact]
  public void PolledWatchesDeliverMergedUpdatesOnThePollTimer() {
    using (Net oNet = new Net()) {
      WatchInfo oIbm = oNet.watch("IBM", WatchInfo.WATCH_UPDATES);
      oNet.PRO_oClient.setPollFreq(300);
      oNet.page("set_watch_polled" + CLIENT + " MNM_INDEX_FIELD 1 0");
      Assert.True(oIbm.isPolled());
      oNet.publish("IBM", "1");
      // The three updates (field 2 = 1), (field 4 = x) and (field 2 = 3) are merged into one
      // message with 2 = 3 and 4 = x, as the last kind-2 call confirms.
      oNet.publish("IBM", "x", 4);
      oNet.publish("IBM", "3");
      Assert.True(oNet.PRO_oRec.waitFor(2, 1));
      // All three updates were merged, and the poll timer has emptied the pending merge.
      Assert.True(Net.until(() => oIbm.getMergedCount() == 3 && oIbm.getCurMerged() == 0));
      // Fewer than three kind-2 calls shows that the updates were merged and not passed on one by
      // one.
      Assert.True(oNet.PRO_oRec.count(2) < 3);
      OMNM oLast = oNet.PRO_oRec.last(2);
      Assert.Equal("3", oLast.OMgetDataString(2, 0));
      Assert.Equal("x", oLast.OMgetDataString(4, 0));
      Assert.Contains("polled", oNet.page("display_watch_meters" + CLIENT));
      oNet.page("reset_watch_meters" + CLIENT);
      Assert.Equal(0, oIbm.getMergedCount());

      // Once the watch is async again, each publish gives one more call and nothing is merged.
      oNet.page("set_watch_async" + CLIENT + " MNM_INDEX_FIELD 1 0");
      int iBefore = oNet.PRO_oRec.count(2);
      oNet.publish("IBM", "4");
      Assert.True(oNet.PRO_oRec.waitFor(2, iBefore + 1));
      Assert.Equal(0, oIbm.getMergedCount());
    }
  }

  [Fact]
  public void MuxMergesPerKeyAndAllWatchesPagesGoThroughTheEngine() {
    using (Net oNet = new Net()) {
      // A watch on field 1 with no value receives every symbol. setMux on field 1 merges
      // separately for each value of that field.
      WatchInfo oAll = oNet.PRO_oClient.addWatch(new int[] { 1 }, new string[] { null }, oNet.PRO_oRec, null, false);
      oAll.setMux(new int[] { 1 });
      oNet.page("set_all_watches_polled" + CLIENT);
      oNet.publish("IBM", "1");
      oNet.publish("MSFT", "2");
      oNet.publish("IBM", "3");
      // IBM's two updates merge to 3, while MSFT keeps its own 2.
      Assert.True(oNet.PRO_oRec.waitFor(2, 1, "MSFT") && Net.until(() => oAll.getCurMerged() == 0));
      Assert.Equal("3", oNet.PRO_oRec.last(2, "IBM").OMgetDataString(2, 0));
      Assert.Equal("2", oNet.PRO_oRec.last(2, "MSFT").OMgetDataString(2, 0));

      oNet.page("set_all_watches_async" + CLIENT);
      Assert.False(oAll.isPolled());
      oNet.PRO_oClient.setAllWatchesPolled();
      oNet.PRO_oClient.setAllWatchesAsync();
      oNet.PRO_oClient.removeWatch(oAll);
    }
  }

  [Fact]
  public void FlashGoesOnWithAnUpdateAndOffAfterItsInterval() {
    using (Net oNet = new Net()) {
      oNet.PRO_oClient.addWatch(oNet.PRO_oQuotes, new string[] { "IBM" }, WatchInfo.WATCH_UPDATES, oNet.PRO_oRec, null,
                                true, 200, false, 0, true, false, true);
      oNet.publish("IBM", "1");
      Assert.True(oNet.PRO_oRec.waitFor(OmneStreamEngine.FLASH_OFF_CB, 1));
      // The recorder must hold exactly three calls, of kinds 2, 4 and 5 in that order, once the
      // flash-off callback has come.
      Assert.Equal(new int[] { 2, 4, 5 }, oNet.PRO_oRec.PRO_oCalls.ConvertAll(c => c.Key).ToArray());
    }
  }

  [Fact]
  public void FiltersSkipAttachedWatchesAndCountTheirMatches() {
    using (Net oNet = new Net()) {
      WatchInfo oAll = oNet.PRO_oClient.addWatch(new int[] { 1 }, new string[] { null }, oNet.PRO_oRec, null, false);
      WatchInfo oOther = oNet.PRO_oClient.addWatch(new int[] { 2 }, new string[] { null }, new Rec(), null, false);
      FilterInfo oFilter = oNet.PRO_oClient.addFilter();
      oFilter.add(new int[] { 1 }, new string[] { "IBM" });
      oAll.attachFilter(oFilter);
      oOther.attachFilter(oFilter);
      oNet.publish("IBM", "1");
      oNet.publish("MSFT", "2");
      // IBM was published before MSFT, so once MSFT has arrived an unfiltered IBM update would
      // already be there. That makes the zero IBM count meaningful.
      Assert.True(oNet.PRO_oRec.waitFor(2, 1, "MSFT"));
      Assert.Equal(0, oNet.PRO_oRec.count(2, "IBM"));
      Assert.Contains("Matches : 1\nAssociated Watches : 2", oNet.page("display_filter_info" + CLIENT));
      // The dump reads key id 1, with data (1), data IBM, and one value behind that key.
      Assert.Equal("Subscriptions : 1\n  1 1 IBM : 1 entries\n", oNet.page("display_filter_subscriptions" + CLIENT));
      // A filter that is still attached cannot be removed (error 9).
      Assert.Equal(9, Assert.Throws<OMException>(() => oNet.PRO_oClient.removeFilter(oFilter)).OMgetLastError());

      oAll.detachFilter(oFilter);
      oNet.publish("IBM", "3");
      Assert.True(oNet.PRO_oRec.waitFor(2, 1, "IBM"));
      oAll.attachFilter(oFilter);
      // detachAll frees the filter from both watches, so removeFilter then succeeds.
      oFilter.detachAll();
      Assert.Contains("Associated Watches : 0", oNet.page("display_filter_info" + CLIENT));
      oNet.PRO_oClient.removeFilter(oFilter);
      Assert.Empty(oNet.PRO_oClient.getFilterList());
    }
  }

  [Fact]
  public void ElseCountersCountMessagesAndBytesPerKey() {
    using (Net oNet = new Net()) {
      oNet.PRO_oClient.addWatch(new int[] { 1 }, new string[] { null }, oNet.PRO_oRec, null, false);
      ElseCounter oPerKey = oNet.PRO_oClient.addElseCounter(new int[] { 1 }, new string[] { null });
      ElseCounter oIbm = oNet.PRO_oClient.addElseCounter(new int[] { 1 }, new string[] { "IBM" });
      oNet.publish("IBM", "1");
      oNet.publish("MSFT", "2");
      oNet.publish("IBM", "3");
      Assert.True(Net.until(() => oPerKey.messages() == 3));
      Assert.Equal(2, oPerKey.messages(new string[] { "IBM" }));
      Assert.Equal(1, oPerKey.messages(new string[] { "MSFT" }));
      Assert.Equal(2, oIbm.messages());
      // The IBM counter and the IBM key of the per-key counter count the same bytes.
      Assert.True(oIbm.bytes() > 0 && oPerKey.bytes(new string[] { "IBM" }) == oIbm.bytes());
      // The start and reset times are moved 125 and 65 seconds back, so the display shows elapsed
      // seconds with a fraction, such as (125.
      typeof(ElseCounter).GetField("PRO_oStartTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(oIbm, DateTime.Now.AddSeconds(-125));
      typeof(ElseCounter).GetField("PRO_oResetTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(oIbm, DateTime.Now.AddSeconds(-65));
      string sShown = oNet.page("display_else_counters" + CLIENT);
      Assert.Contains("(125.", sShown);
      Assert.Contains("(65.", sShown);
      Assert.Contains("1=IBM", sShown);
      Assert.Contains("Messages :            2", sShown);

      oNet.page("reset_else_counters" + CLIENT);
      Assert.Equal(0, oPerKey.messages());
      oNet.publish("IBM", "4");
      Assert.True(Net.until(() => oIbm.messages() == 1));
      oNet.PRO_oClient.resetElseCounter(oIbm);
      Assert.Equal(0, oIbm.messages());
      oNet.PRO_oClient.removeElseCounter(oIbm);
      // A counter that has already been removed gives error 7. Only the per-key counter is left.
      Assert.Equal(7, Assert.Throws<OMException>(() => oNet.PRO_oClient.removeElseCounter(oIbm)).OMgetLastError());
      Assert.Single(oNet.PRO_oClient.getElseCounters());
    }
  }

  [Fact]
  public void WatchFinderFindsAgainAndAgain() {
    using (Net oNet = new Net()) {
      WatchInfo oIbm = oNet.watch("IBM", WatchInfo.WATCH_IMAGE_AND_UPDATES);
      WatchInfo oMsft = oNet.watch("MSFT", WatchInfo.WATCH_IMAGE_AND_UPDATES);
      FilterInfo oFilter = oNet.PRO_oClient.addFilter();
      oFilter.add(new int[] { 1 }, new string[] { "IBM" });
      oMsft.attachFilter(oFilter);

      WatchFinder oFinder = oNet.PRO_oClient.getWatchFinder(oNet.PRO_oQuotes, 3);
      oFinder.addSubscription(new int[] { 1 }, new string[] { "IBM" });
      for (int c = 0; c < 2; c++) {
        // The same finder gives the same result on repeated calls. The IBM filter on oMsft does
        // not make oMsft match.
        Assert.Equal(new ArrayList { oIbm }, oFinder.findWatches(oNet.PRO_oClient));
      }
      WatchFinder oMsftFinder = oNet.PRO_oClient.getWatchFinder(3, "quotes", new int[] { 1 });
      oMsftFinder.addSubscription(new int[] { 1 }, new string[] { "MSFT" });
      Assert.Equal(new ArrayList { oMsft }, oMsftFinder.findWatches(oNet.PRO_oClient));
      // A finder with no subscriptions added returns every watch of the service, in the order they
      // were added.
      Assert.Equal(new ArrayList { oIbm, oMsft }, oNet.PRO_oClient.getWatchFinder(3, "quotes", new int[] { 1 }).findWatches(oNet.PRO_oClient));
      // An unknown service name gives error 11.
      Assert.Equal(11, Assert.Throws<OMException>(() => oNet.PRO_oClient.getWatchFinder(3, "nobody", new int[] { 1 })).OMgetLastError());
    }
  }

  [Fact]
  public void ReservedFieldsAreRefusedInWatchSubscriptions() {
    using (Net oNet = new Net()) {
      // Field ids 32000 and 32100 are refused with error 6 by addWatch, expandWatch and
      // contractWatch, while field 1 is accepted.
      Assert.Equal(6, Assert.Throws<OMException>(() => oNet.PRO_oClient.addWatch(new int[] { 32000 }, new string[] { null }, oNet.PRO_oRec, null, false)).OMgetLastError());
      WatchInfo oWatch = oNet.PRO_oClient.addWatch(new int[] { 1 }, new string[] { null }, oNet.PRO_oRec, null, false);
      Assert.Equal(6, Assert.Throws<OMException>(() => oNet.PRO_oClient.expandWatch(oWatch, new int[] { 32100 }, new string[] { null })).OMgetLastError());
      Assert.Equal(6, Assert.Throws<OMException>(() => oNet.PRO_oClient.contractWatch(oWatch, new int[] { 32100 }, new string[] { null })).OMgetLastError());
    }
  }
}

}
