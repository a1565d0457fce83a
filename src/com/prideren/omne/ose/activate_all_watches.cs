/*
 * Activates every watch of the named engine that is not yet activated.
 */
namespace com.prideren.omne.ose
{
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMPage = com.prideren.omne.om.OMPage;

	public class activate_all_watches : OmneStreamEnginePage
	{

	  public activate_all_watches() : base()
	  {
	  }

	  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
	  {

		OmneStreamEngine oSe = getEngine(oVerse, oReadNM);

		System.Collections.IList oList = oSe.getWatchList();

		for (int i = 0; i < oList.Count; i++)
		{
		  // Watches that are already activated are skipped, so activateWatch is only called for
		  // inactive ones.
		  if (!((WatchInfo)oList[i]).isActivated())
		  {
		oSe.activateWatch((WatchInfo)oList[i]);
		  }
		}

	  }

	}

}
