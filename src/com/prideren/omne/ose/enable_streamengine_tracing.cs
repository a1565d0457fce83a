/*
 * Sets the tracing level of the named engine to the integer given in the generic parameter; the
 * help text lists the engine name and parameter as inputs.
 */
namespace com.prideren.omne.ose
{
	using OMErrors = com.prideren.omne.om.OMErrors;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMPage = com.prideren.omne.om.OMPage;

	public class enable_streamengine_tracing : OmneStreamEnginePage
	{

	  public enable_streamengine_tracing() : base()
	  {
	OMsetHelp("MNM_OMNESTREAMENGINE_NAME 1 data " +
		  "MNM_GENERIC_PARAMETER 1 data + \n");
	  }

	  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
	  {

		OmneStreamEngine oSe = getEngine(oVerse, oReadNM);

		int iLevel = getParamInt(oReadNM, OmneStreamEngineCmd.OM_DICT_GENERIC_PARAMETER);

		oSe.enableTracing(iLevel);

	  }

	}

}
