/*
 * Dumps the named engine's watches into the reply. It shows either all of them or only the one
 * picked by an optional index. An optional report type of "all" passes true to each watch's dump,
 * and any other non-empty value raises a protocol error.
 */
namespace com.prideren.omne.ose
{
	using OMErrors = com.prideren.omne.om.OMErrors;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMPage = com.prideren.omne.om.OMPage;
	using System.Text;

	public class display_watch_info : OmneStreamEnginePage
	{

	  public display_watch_info() : base()
	  {
	OMsetHelp("MNM_OMNESTREAMENGINE_NAME 1 data " +
		  "[MNM_REPORT_TYPE 1 all] [MNM_INDEX_FIELD 1 data]\n");
	  }

	  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
	  {

		OmneStreamEngine oSe = getEngine(oVerse, oReadNM);

		string sReport;
		OMNM oNm;
		WatchInfo oInfo;
		string sIndex;
		System.Collections.IList oList, oShowList;
		StringBuilder sb;

		bool bAll = false;
		int iIndex = 0;

		sReport = getOptParam(oReadNM, OmneStreamEngineCmd.OM_DICT_REPORT_TYPE);
		if (sReport != "")
		{
		  if (sReport.CompareTo("all") == 0)
		  {
			bAll = true;
		  }
		  else
		  {
			throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "display_watch_info");
		  }
		}

		sIndex = getOptParam(oReadNM, OmneStreamEngineCmd.OM_DICT_INDEX_FIELD);
		if (sIndex != "")
		{
		  // A given index is checked against the watch list and wrapped in a one-item list, so the
		  // loop below handles both cases.
		  iIndex = getParamInt(oReadNM, OmneStreamEngineCmd.OM_DICT_INDEX_FIELD);

		  oList = oSe.getWatchList();
		  if (iIndex < 0 || iIndex >= oList.Count)
		  {
			throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "display_watch_info");
		  }
		  oInfo = (WatchInfo)oList[iIndex];

		  oShowList = new System.Collections.ArrayList();
		  oShowList.Add(oInfo);
		}
		else
		{
		  oShowList = oSe.getWatchList();
		}

		for (int i = 0; i < oShowList.Count; i++)
		{

		  oInfo = (WatchInfo)oShowList[i];

		  oNm = new OMNM();
		  sb = new StringBuilder();

		  // The number shown is the watch's position in the engine list in both cases, so index 3
		  // prints "Watch #3" rather than "#0".
		  sb.Append("Watch #" + (sIndex != "" ? iIndex : i) + " (" + oInfo.GetHashCode() + ")" + "\n\n");
		  oInfo.dump(sb, bAll);

		  appendText(oWriteMsg, oNm, sb.ToString());
		}

	  }

	}

}
