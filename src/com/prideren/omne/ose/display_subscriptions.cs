/*
 * A page that has the engine dump its subscriptions into a buffer and appends that text, under a
 * new empty OMNM, to the output message.
 */
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Command to display subscription information.
	/// </summary>
	public class display_subscriptions : OmneStreamEnginePage
	{
		public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, 
                OMNM oReadNm, 
				OMMessage oWriteMsg, System.String sLang)
		{
			OmneStreamEngine oVE = getEngine(oVerse, oReadNm);
			OMNM oOutNm = new OMNM();
			
            System.Text.StringBuilder oStrBuff = new System.Text.StringBuilder();
			
			oVE.dumpSubscriptions(oStrBuff);
			
			OMPage.appendText(oWriteMsg, oOutNm, oStrBuff.ToString());
		}
	}
}
