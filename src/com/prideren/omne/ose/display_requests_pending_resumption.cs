/*
 * Lists the engine's suspended requests, one output entry per request, each starting with its list
 * index right-adjusted to width 8 and then ": ". An optional report-type parameter may only be
 * "all", which passes true to each request's dump. Any other nonempty value raises a protocol
 * error before anything is written.
 */
using System;
using System.Text;
using com.prideren.omne.om;


namespace com.prideren.omne.ose {
public class display_requests_pending_resumption : OmneStreamEnginePage {
  public display_requests_pending_resumption () {
    OMsetHelp (
              "MNM_OMNESTREAMENGINE_NAME 1 data [MNM_REPORT_TYPE 1 all] [MNM_INDEX_FIELD 1 data]\n"          
                );
  }

  public override void OMrunPage (OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang) {
    OmneStreamEngine oSe = getEngine (oVerse, oReadNM);
    string sScope = OMPage.getOptParam (oReadNM, OmneStreamEngineCmd.OM_DICT_REPORT_TYPE);
    bool fAll = false;
    // An absent option is compared as an empty string and leaves fAll false, giving the shorter
    // dump.
    if (sScope != "") {
      if (sScope.CompareTo ("all")==0) { fAll = true; }
      else {
        throw OMErrors.OMcreate (OMErrors.OM_PROTOCOL, this, "display_requests_pending_resumption");
      }
    }

    System.Collections.IList oRqs = oSe.getSuspRqs ();
    for (int i=0; i<oRqs.Count; i++) {
      OMRequest oRq = (OMRequest) oRqs [i];
      {
        // A fresh OMNM per request, marked with addLine before the text is appended, keeps each
        // request's text apart from the others.
        OMNM oNm = new OMNM ();

        StringBuilder oBuf = new StringBuilder ();
        oBuf.Append (OMMisc.OMrightAdjust (System.Convert.ToString (i), 8));
        oBuf.Append (": ");
        oRq.OMdump (fAll, oBuf);
        OMPage.addLine (oNm);
        OMPage.appendText (oWriteMsg, oNm, oBuf.ToString ());
      }
    }
  }
}
}
