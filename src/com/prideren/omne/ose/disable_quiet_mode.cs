/*
 * Turns off quiet mode on the engine set on this page and notifies the engine's command callback
 * when one exists; any exception thrown by the callback is ignored.
 */
namespace com.prideren.omne.ose
{
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMPage = com.prideren.omne.om.OMPage;

	public class disable_quiet_mode : OseStdPage
	{

	  public disable_quiet_mode() : base()
	  {
	  }

	  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
	  {

		// Uses the engine given through setEngine rather than one looked up from the request.
		OmneStreamEngine oSe = getEngine();

		oSe.PRO_bQuietMode = false;

		if (oSe.PRO_oCmdCb != null)
		{
		  try
		  {
			oSe.PRO_oCmdCb.notify(OmneStreamEngine.DISABLE_QUIET_MODE, null);
		  }
		  catch (System.Exception)
		  {
			// ignore
		  }
		}

	  }

	}

}
