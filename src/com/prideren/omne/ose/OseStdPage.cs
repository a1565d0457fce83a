/*
 * Reports the channel and engine handed to the page through its setters, not looked up from the
 * verse, and writes both as multi-line text into the reply.
 */
namespace com.prideren.omne.ose
{
	using OMErrors = com.prideren.omne.om.OMErrors;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMPage = com.prideren.omne.om.OMPage;
	using OmneChannel = com.prideren.omne.omnechannel.OmneChannel;

	public class OseStdPage : OmneStreamEnginePage
	{

	  protected internal OmneChannel PRO_oChannel;
	  protected internal OmneStreamEngine PRO_oEngine;

	  public OseStdPage() : base()
	  {
	PRO_oChannel = null;
	PRO_oEngine = null;
	  }

	  public virtual void setChannel(OmneChannel oChannel)
	  {
	PRO_oChannel = oChannel;
	  }

	  public virtual void setEngine(OmneStreamEngine oEngine)
	  {
	PRO_oEngine = oEngine;
	  }

	  public virtual OmneChannel getChannel()
	  {
	return PRO_oChannel;
	  }

	  public virtual OmneStreamEngine getEngine()
	  {
	return PRO_oEngine;
	  }

	  /// <summary>
	  /// setChannel and setEngine must be called before this runs, because both getters' results
	  /// are dereferenced here without a check.
	  /// </summary>
	  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
	  {

		OMNM oNm = new OMNM();

		// Each ToString result becomes a separate multi-line text item, and the finished message
		// is then appended to the reply in one call.
		oNm.OMaddData(OMPage.OM_DICT_MULTI_LINE_TEXT, "     OmneChannel : " + getChannel().ToString() + "\n");
		oNm.OMaddData(OMPage.OM_DICT_MULTI_LINE_TEXT, "OmneStreamEngine : " + getEngine().ToString() + "\n");

		oWriteMsg.OMappendMsg(oNm.OMwriteMsg());

	  }

	}

}
