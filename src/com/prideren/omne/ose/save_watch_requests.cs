/*
 * Saves the named engine's watches of one type to the file given in the request. The type text is
 * mapped to the matching WatchInfo constant before saveWatches is called.
 */
namespace com.prideren.omne.ose
{
	using OMErrors = com.prideren.omne.om.OMErrors;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMPage = com.prideren.omne.om.OMPage;

	public class save_watch_requests : OmneStreamEnginePage
	{

	  public save_watch_requests() : base()
	  {
	OMsetHelp("MNM_OMNESTREAMENGINE_NAME 1 <stream_engine> " +
		  "MNM_FILE_NAME 1 <file> [MNM_GENERIC_PARAMETER 1 <image|updates|both>] + \n");
	  }

	  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
	  {

		OmneStreamEngine oSe = getEngine(oVerse, oReadNM);

		string sFile = getParam(oReadNM, OmneStreamEngineCmd.OM_DICT_FILE_NAME);

		string sType = getOptParam(oReadNM, OmneStreamEngineCmd.OM_DICT_GENERIC_PARAMETER);
		int iType;

		// The type is effectively required even though it is read as optional: an empty or unknown
		// value raises a protocol error, and the file is written only for image, updates or both.
		if (sType.CompareTo("image") == 0)
		{
		  iType = WatchInfo.WATCH_IMAGE;
		}
		else if (sType.CompareTo("updates") == 0)
		{
		  iType = WatchInfo.WATCH_UPDATES;
		}
		else if (sType.CompareTo("both") == 0)
		{
		  iType = WatchInfo.WATCH_IMAGE_AND_UPDATES;
		}
		else
		{
		  throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "save_watch_requests");
		}

		oSe.saveWatches(sFile, iType);
	  }
	}

}
