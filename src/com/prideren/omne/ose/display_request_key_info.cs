/*
 * Writes a dump of each request-info entry of the named engine into the reply, one text block per
 * entry, each built in its own builder.
 */
namespace com.prideren.omne.ose
{
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMMessage = com.prideren.omne.om.OMMessage;
	using OMPage = com.prideren.omne.om.OMPage;
	using System.Text;

	public class display_request_key_info : OmneStreamEnginePage
	{

	  public display_request_key_info() : base()
	  {
	  }

	  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
	  {

		OmneStreamEngine oSe = getEngine(oVerse, oReadNM);

		OMNM oNm;
		RqInfo oInfo;
		StringBuilder sb;
		System.Collections.IList oList = oSe.getRqInfoList();

		for (int i = 0; i < oList.Count; i++)
		{

		  oInfo = ((RqInfo)oList[i]);

		  oNm = new OMNM();
		  sb = new StringBuilder();

		  oInfo.OMdump(sb);

		  appendText(oWriteMsg, oNm, sb.ToString());
		}

	  }

	}

}
