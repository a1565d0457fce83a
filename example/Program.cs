// The start: one verse, a feed engine and a client engine on one device. The feed serves "quotes"
// with QuotePage and publishes updates; the client watches two keys. Then admin command lines
// (page [FIELD count data ...]) are read from standard input and run as the OMNE host would.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.ose;

namespace OseExample {

// answers each key (field 1) it is asked for with a price (field 2)
public class QuotePage : OseStdPage {
  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang) {
    for (int c = 0; c < oReadNM.OMgetFieldCount(1); c++) {
      string sSymbol = oReadNM.OMgetDataString(1, c);
      int iPrice = 100;
      foreach (char cChar in sSymbol) {
        iPrice += cChar % 10;
      }
      OMNM oNm = new OMNM();
      oNm.OMaddData(1, sSymbol);
      oNm.OMaddData(2, iPrice + ".00");
      oWriteMsg.OMappendMsg(oNm.OMwriteMsg());
    }
  }
}

public class Printer : WatchCb, RqCb {
  private static readonly string[] PRI_asTypes = { "", "image", "update", "time-out", "flash on", "flash off" };
  public int PRO_iCalls;

  public void notify(OMNM oNM, int iType, WatchInfo oWatch, object oContext) {
    lock (this) {
      Console.Out.WriteLine("watch " + oContext + ": " + PRI_asTypes[iType] + " " + (oNM == null ? "" : oNM.ToString()));
      PRO_iCalls++;
      Monitor.PulseAll(this);
    }
  }

  public void notify(OMRequest oRq, OMNM oNM, object oContext) {
    lock (this) {
      Console.Out.WriteLine("request " + oContext + ": " + (oNM == null ? "time-out" : "answer " + oNM.ToString()));
    }
  }

  public void waitFor(int iCalls) {
    lock (this) {
      DateTime oEnd = DateTime.Now.AddSeconds(5);
      while (PRO_iCalls < iCalls && DateTime.Now < oEnd) {
        Monitor.Wait(this, 100);
      }
    }
  }
}

// the OMNE admin client is not rebuilt: this runs one typed command line on the verse's pages
public class AdminConsole {
  private static readonly Dictionary<string, int> PRI_oFields = new Dictionary<string, int> {
    { "MNM_OMNESTREAMENGINE_NAME", OmneStreamEngineCmd.OM_DICT_OMNESTREAMENGINE },
    { "MNM_INDEX_FIELD", OmneStreamEngineCmd.OM_DICT_INDEX_FIELD },
    { "MNM_REPORT_TYPE", OmneStreamEngineCmd.OM_DICT_REPORT_TYPE },
    { "MNM_GENERIC_PARAMETER", OmneStreamEngineCmd.OM_DICT_GENERIC_PARAMETER },
    { "MNM_FILE_NAME", OmneStreamEngineCmd.OM_DICT_FILE_NAME },
  };

  public static string run(OMNEVerse oVerse, string sLine) {
    string[] asWords = sLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
    OMPage oPage = null;
    try {
      OMNM oNm = new OMNM();
      oNm.OMaddData(0, asWords[0]);
      for (int c = 1; c + 1 < asWords.Length; c += 2) {
        int iId = PRI_oFields.ContainsKey(asWords[c]) ? PRI_oFields[asWords[c]] : int.Parse(asWords[c]);
        if (asWords[c + 1] == "1" && c + 2 < asWords.Length) {
          oNm.OMaddData(iId, asWords[c + 2]);
          c++;
        } else {
          oNm.OMaddField(iId);
        }
      }
      oPage = (OMPage)oVerse.OMgetPageEnc("pages_encyclopaedia").OMlookUp(asWords[0]);
      OMMessage oOut = new OMMessage();
      oPage.OMrunPage(oVerse, "admin", oNm, oOut, "en");
      StringBuilder oText = new StringBuilder();
      foreach (OMNM oLine in oOut.OMgetNMs()) {
        for (int c = 0; c < oLine.OMgetFieldCount(OMPage.OM_DICT_MULTI_LINE_TEXT); c++) {
          oText.Append(oLine.OMgetDataString(OMPage.OM_DICT_MULTI_LINE_TEXT, c));
        }
      }
      return oText.Length > 0 ? oText.ToString() : asWords[0] + ": done\n";
    } catch (Exception e) {
      string sHelp = oPage == null ? "" : oPage.OMgetHelp();
      return asWords[0] + ": " + e.Message + "\n" + (sHelp.Length > 0 ? "usage: " + asWords[0] + " " + sHelp + "\n" : "");
    }
  }
}

public class Program {
  public static void Main(string[] asArgs) {
    OMNEVerse oVerse = OMNEVerseGenerator.create("example");
    OmneStreamEngine oFeed = new OmneStreamEngine(oVerse, "feed", "example_device");
    OmneStreamEngine oClient = new OmneStreamEngine(oVerse, "client", "example_device");
    Printer oPrinter = new Printer();

    oFeed.getEnc().OMaddPackage("OseExample");
    oFeed.registerSrvc("quotes", "QuotePage", OmneStreamEngine.FORWARD_ALL);
    oFeed.start();
    oClient.start();

    RqInfo oQuotes = oClient.addRqInfo(new int[] { 1 }, "quotes");
    oClient.addWatch(oQuotes, new string[] { "IBM" }, WatchInfo.WATCH_IMAGE_AND_UPDATES, oPrinter, "IBM", false, true);
    oClient.addWatch(oQuotes, new string[] { "MSFT" }, WatchInfo.WATCH_IMAGE_AND_UPDATES, oPrinter, "MSFT", false, true);
    oPrinter.waitFor(2);

    string[,] asUpdates = { { "IBM", "101.25" }, { "MSFT", "412.50" }, { "IBM", "101.75" } };
    for (int c = 0; c < asUpdates.GetLength(0); c++) {
      OMNM oUpdate = new OMNM();
      oUpdate.OMaddData(1, asUpdates[c, 0]);
      oUpdate.OMaddData(2, asUpdates[c, 1]);
      oFeed.sendMsg(oUpdate);
    }
    oPrinter.waitFor(5);

    // a request that waits for resumption: nobody serves "news" when it is sent, and the client
    // does not resume by itself; the feed serves it afterwards (resume it with a typed command)
    AdminConsole.run(oVerse, "disable_auto_resumption MNM_OMNESTREAMENGINE_NAME 1 client");
    OMNM oNews = new OMNM();
    oNews.OMaddData(0, "news");
    oNews.OMaddData(1, "IBM");
    oClient.addRq(oNews, oPrinter, "news");
    for (int c = 0; c < 100 && oClient.getSuspRqs().Count == 0; c++) {
      Thread.Sleep(50);
    }
    oFeed.registerSrvc("news", "QuotePage", OmneStreamEngine.FORWARD_ALL);

    string sLine;
    while ((sLine = Console.In.ReadLine()) != null) {
      if (sLine.Trim().Length > 0) {
        Console.Out.Write(AdminConsole.run(oVerse, sLine));
      }
    }
    oClient.stop();
    oFeed.stop();
  }
}

}
