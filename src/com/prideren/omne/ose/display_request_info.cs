/*
 * Writes a dump of each request of the named engine into the reply, one text block per request,
 * with an optional report type that selects the fuller dump.
 */
namespace com.prideren.omne.ose
{
	using OMErrors = com.prideren.omne.om.OMErrors;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMPage = com.prideren.omne.om.OMPage;
	using OMRequest = com.prideren.omne.om.OMRequest;
	using System.Text;

	public class display_request_info : OmneStreamEnginePage
	{

	  public display_request_info() : base()
	  {
	  }

	  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
	  {

		OmneStreamEngine oSe = getEngine(oVerse, oReadNM);

		string sReport;
		bool bAll = false;

		sReport = getOptParam(oReadNM, OmneStreamEngineCmd.OM_DICT_REPORT_TYPE);
		// An empty parameter keeps the default dump. Only the exact text "all" sets bAll, and any
		// other value raises a protocol error.
		if (sReport != "")
		{
		  if (sReport.CompareTo("all") == 0)
		  {
			bAll = true;
		  }
		  else
		  {
			throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "display_request_info");
		  }
		}

		OMNM oNm;
		OMRequest oRq;
		System.Collections.IList oList = oSe.getRqList();
		StringBuilder sb;

		for (int i = 0; i < oList.Count; i++)
		{

		  oRq = (OMRequest)oList[i];
		  oNm = new OMNM();
		  sb = new StringBuilder();

		  // bAll is passed straight to each request's dump.
		  oRq.OMdump(bAll, sb);

		  appendText(oWriteMsg, oNm, sb.ToString());
		}

	  }

	}

}
