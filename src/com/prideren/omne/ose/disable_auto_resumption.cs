using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Command to disable auto-resume of system requests upon reconnection.
	/// </summary>
	public class disable_auto_resumption : OmneStreamEnginePage
	{
		public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, 
                OMNM oReadNM, 
				OMMessage oWriteMsg, System.String sLang)
		{
			OmneStreamEngine oVE = getEngine(oVerse, oReadNM);
			
			// False stops system requests from being resumed automatically when the channel
			// reconnects.
			oVE.autoResumption(false);
		}
	}
}
