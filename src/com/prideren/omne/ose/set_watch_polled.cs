/*
 * Sets one watch of the named engine to polled mode, chosen by its zero-based position in the
 * engine's watch list.
 */
namespace com.prideren.omne.ose
{
	using OMErrors = com.prideren.omne.om.OMErrors;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMPage = com.prideren.omne.om.OMPage;

	public class set_watch_polled : OmneStreamEnginePage
	{

	  public set_watch_polled() : base()
	  {
	OMsetHelp("MNM_OMNESTREAMENGINE_NAME 1 data " +
		  "MNM_INDEX_FIELD 1 data + \n");
	  }

	  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
	  {

		OmneStreamEngine oSe = getEngine(oVerse, oReadNM);

		int iIndex = getParamInt(oReadNM, OmneStreamEngineCmd.OM_DICT_INDEX_FIELD);

		System.Collections.IList oList = oSe.getWatchList();

		// An out-of-range index raises a protocol error before setPolled is reached.
		if (iIndex < 0 || iIndex >= oList.Count)
		{
		  throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "set_watch_polled");
		}

		oSe.setPolled((WatchInfo)oList[iIndex]);
	  }
	}

}
