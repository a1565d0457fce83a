/*
 * Aborts the suspended request named by the generic parameter on the named engine, raising error 7
 * when abortSuspRq returns false.
 */
namespace com.prideren.omne.ose
{
	using OMErrors = com.prideren.omne.om.OMErrors;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMPage = com.prideren.omne.om.OMPage;

	public class abort_suspended_request : OmneStreamEnginePage
	{

	  public abort_suspended_request() : base()
	  {
	  }

	  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
	  {

		OmneStreamEngine oSe = getEngine(oVerse, oReadNM);

		string sKey = getParam(oReadNM, OmneStreamEngineCmd.OM_DICT_GENERIC_PARAMETER);

		if (!oSe.abortSuspRq(sKey))
		{
		  throw OMErrors.OMcreate(7, this, "abort_suspended_request");
		}

	  }

	}

}
