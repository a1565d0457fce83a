/*
 * A page that appends one text block per else counter of the engine. Each block is headed by the
 * counter's list position and hash code, followed by the counter's own string form.
 */
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Command to display else counter information.
	/// </summary>
	public class display_else_counters : OmneStreamEnginePage
	{
        public display_else_counters()
        {
            OMsetHelp("MNM_OMNESTREAMENGINE_NAME 1 data MNM_INDEX_FIELD 1 data + \n");
        }

		public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, 
                OMNM oReadNM, 
				OMMessage oWriteMsg, System.String sLang)
		{
			OmneStreamEngine oVE = getEngine(oVerse, oReadNM);
			System.Collections.IList oElseCounters = oVE.getElseCounters();
			OMNM oOutNm;
			
			for (int i = 0; i < oElseCounters.Count; i++)
			{
				ElseCounter oCounter = (ElseCounter) oElseCounters[i];
				
				// A new empty OMNM is made for each counter, so each counter's block is appended
				// on its own call rather than as one combined text.
				oOutNm = new OMNM();
				
                System.Text.StringBuilder oBuffer = new System.Text.StringBuilder();
				
				oBuffer.Append("Else Counter #" + i + " (" + oCounter.GetHashCode() + ")\n\n");
				oBuffer.Append(oCounter.ToString() + "\n");

				
				OMPage.appendText(oWriteMsg, oOutNm, oBuffer.ToString());
			}
		}
	}
}
