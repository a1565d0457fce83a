/*
 * Tests one-shot requests: answers, resends, time-outs, removal and the callout display. It also
 * checks which answers a stored request keeps, and how requests to unregistered services are
 * suspended, then resumed automatically, resumed by hand or aborted through admin commands. An
 * orphaned answer test captures trace output on the error console. Requests are built by quote(),
 * with the service in field 0 and the key in field 1.
 */
using System;
using System.IO;
using com.prideren.omne.om;
using com.prideren.omne.ose;
using Xunit;

namespace OseTests {

// requests, time-outs and suspended requests
public class RequestTests {
  private static OMNM quote(string sKey, string sSrvc = "quotes") {
    OMNM oNm = Net.rq(sSrvc);
    oNm.OMaddData(1, sKey);
    return oNm;
  }

  [Fact]
  public void RequestsAreAnsweredResentRemovedOrTimedOut() {
    using (Net oNet = new Net()) {
      OmneStreamEngine oClient = oNet.PRO_oClient;
      // Timeout of 5000 ms; the answer is filed as RQ for IBM.
      OMRequest oRq = oClient.addRq(quote("IBM"), oNet.PRO_oRec, 5000, null);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 1, "IBM"));
      // Polls until the answered request has left the callout list.
      Assert.True(Net.until(() => oNet.page("display_callout_info MNM_OMNESTREAMENGINE_NAME 1 client").StartsWith("CallOut entries : 0")));
      // Resending the stored request yields a second IBM answer.
      oClient.resendRq(oRq);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 2, "IBM"));

      // No engine serves nobody, so after 200 ms the callback gets a null answer. That counts as
      // RQ_TIMEOUT, and RQ stays at 2.
      oClient.addRqDontStore(quote("X", "nobody"), oNet.PRO_oRec, 200, null);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ_TIMEOUT, 1));
      Assert.Equal(2, oNet.PRO_oRec.count(Rec.RQ));

      // A 60 s timeout keeps this request pending, so it shows in the callout display.
      oClient.addRq(quote("Y", "nobody"), oNet.PRO_oRec, 60000, null);
      Assert.Contains("OMRequest", oNet.page("display_callout_info MNM_OMNESTREAMENGINE_NAME 1 client"));
      Assert.True(oClient.containsRq(oRq));
      oClient.removeRq(oRq);
      Assert.False(oClient.containsRq(oRq));
      oClient.removeAllRqs();
      Assert.Empty(oClient.getRqList());
      // removeAllRqs also clears the pending Y request from the callout list.
      Assert.StartsWith("CallOut entries : 0", oNet.page("display_callout_info MNM_OMNESTREAMENGINE_NAME 1 client"));

      OmneStreamEngine oIdle = oNet.engine("client2");
      // A client that was never started refuses requests with code 11.
      Assert.Equal(11, Assert.Throws<OMException>(() => oIdle.addRq(quote("IBM"), oNet.PRO_oRec, null)).OMgetLastError());
    }
  }

  [Fact]
  public void StoredRequestsKeepTheirAnswersAndShowThem() {
    using (Net oNet = new Net()) {
      oNet.PRO_oClient.addRq(quote("IBM"), oNet.PRO_oRec, null);
      // Not stored, so its answer is not kept for the display.
      oNet.PRO_oClient.addRqDontStore(quote("MSFT"), oNet.PRO_oRec, null);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 2));
      string sShort = oNet.page("display_request_info MNM_OMNESTREAMENGINE_NAME 1 client");
      string sAll = oNet.page("display_request_info MNM_OMNESTREAMENGINE_NAME 1 client MNM_REPORT_TYPE 1 all");
      // Both requests show state done in the short report, but answers appear only with report
      // type all.
      Assert.Equal(2, sShort.Split("State : done").Length - 1);
      Assert.DoesNotContain("Answer :", sShort);
      // 116.00 is the IBM price QuotePage answers with; MSFT's answer is absent because it was not
      // stored.
      Assert.Contains("Answer : 1 1 IBM 2 1 116.00", sAll);
      Assert.DoesNotContain("Answer : 1 1 MSFT", sAll);
    }
  }

  [Fact]
  public void SuspendedRequestResumesByItselfOnceTheServiceRegisters() {
    using (Net oNet = new Net()) {
      // later is not registered yet, so the request is suspended and then resumes by itself once
      // the feed registers it.
      oNet.PRO_oClient.addRq(quote("IBM", "later"), oNet.PRO_oRec, null);
      oNet.PRO_oFeed.registerSrvc("later", "QuotePage", 1);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 1, "IBM"));
      Assert.Empty(oNet.PRO_oClient.getSuspRqs());
    }
  }

  [Fact]
  public void WithoutAutoResumptionRequestsWaitToBeResumedOrAborted() {
    using (Net oNet = new Net()) {
      string sClient = " MNM_OMNESTREAMENGINE_NAME 1 client";
      oNet.page("disable_auto_resumption" + sClient);
      oNet.PRO_oClient.addRq(quote("IBM", "later"), oNet.PRO_oRec, null);
      Assert.True(Net.until(() => oNet.PRO_oClient.getSuspRqs().Count == 1));
      // Each suspended request carries a key, which the admin commands use to resume or abort it.
      string sKey = ((OMRequest)oNet.PRO_oClient.getSuspRqs()[0]).OMgetSuspKey();
      Assert.Contains("suspended, key " + sKey, oNet.page("display_requests_pending_resumption" + sClient));

      oNet.PRO_oFeed.registerSrvc("later", "QuotePage", 1);
      // With auto resumption off, registering the service alone is not enough; this command sends
      // the request on.
      oNet.page("resume_suspended_request" + sClient + " MNM_GENERIC_PARAMETER 1 " + sKey);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 1, "IBM"));

      oNet.PRO_oClient.addRq(quote("MSFT", "never"), oNet.PRO_oRec, null);
      Assert.True(Net.until(() => oNet.PRO_oClient.getSuspRqs().Count == 1));
      sKey = ((OMRequest)oNet.PRO_oClient.getSuspRqs()[0]).OMgetSuspKey();
      // No engine ever registers never, so this request can only be aborted.
      Assert.Equal("abort_suspended_request: done\n", oNet.page("abort_suspended_request" + sClient + " MNM_GENERIC_PARAMETER 1 " + sKey));
      Assert.Empty(oNet.PRO_oClient.getSuspRqs());
      // The aborted key is gone, so resuming it reports error 7.
      Assert.Contains("error 7", oNet.page("resume_suspended_request" + sClient + " MNM_GENERIC_PARAMETER 1 " + sKey));

      oNet.page("enable_auto_resumption" + sClient);
      // With auto resumption back on, registration alone gets the answer again.
      oNet.PRO_oClient.addRq(quote("AA", "later2"), oNet.PRO_oRec, null);
      oNet.PRO_oFeed.registerSrvc("later2", "QuotePage", 1);
      Assert.True(oNet.PRO_oRec.waitFor(Rec.RQ, 1, "AA"));
    }
  }

  [Fact]
  public void AnOrphanedSuspendedAnswerIsAborted() {
    using (Net oNet = new Net()) {
      TextWriter oErr = Console.Error;
      StringWriter oTrace = new StringWriter();
      // Trace output goes to Console.Error, which is captured here and restored in finally.
      Console.SetError(oTrace);
      try {
        oNet.page("enable_streamengine_tracing MNM_OMNESTREAMENGINE_NAME 1 client MNM_GENERIC_PARAMETER 1 20");
        OMNM oNm = quote("IBM", "nobody");
        // Field 32760 carries a request id the client does not hold.
        oNm.OMaddData(32760, "unknown_rq");
        oNet.PRO_oClient.sendMsg(oNm);
        // The trace must report an abort sent for the unmatched request.
        Assert.True(Net.until(() => oTrace.ToString().Contains("sending abort for orphaned rq")));
      } finally {
        Console.SetError(oErr);
      }
    }
  }
}

}
