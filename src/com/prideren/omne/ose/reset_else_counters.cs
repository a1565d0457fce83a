/*
 * A page that resets every else counter the engine holds, calling reset on each entry of
 * getElseCounters in list order, and writes nothing to the output message.
 */
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Command to reset all else counters.
	/// </summary>
	public class reset_else_counters : OmneStreamEnginePage
	{
        public reset_else_counters()
        {
            OMsetHelp("MNM_OMNESTREAMENGINE_NAME 1 data\n");
        }

		public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, 
                OMNM oReadNM, 
				OMMessage oWriteMsg, System.String sLang)
		{
			OmneStreamEngine oVE = getEngine(oVerse, oReadNM);
			System.Collections.IList oElseCounters = oVE.getElseCounters();
			
			for (int i = 0; i < oElseCounters.Count; i++)
			{
				((ElseCounter) oElseCounters[i]).reset();
			}
		}
	}
}
