/*
 * A page that builds a status report for one engine. It shows the name and device, a lifecycle
 * state derived from the started and stopped flags, the channel state, the auto resume and quiet
 * mode flags, and the hot spare group. Then come totals for watches, requests, filters and
 * registrations, and the trace level. Each number is right-adjusted to width 12 so the values line
 * up in one column before the whole text is appended to the output message.
 */
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Command to display stream engine information.
	/// </summary>
	public class display_streamengine_info : OmneStreamEnginePage
	{
		public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, 
                OMNM oReadNM, 
				OMMessage oWriteMsg, System.String sLang)
		{
			OmneStreamEngine oVE = getEngine(oVerse, oReadNM);
			OMNM oOutNm = new OMNM();
				
            System.Text.StringBuilder oBuff = new System.Text.StringBuilder();
			System.String sState;
			
			// Stopped takes precedence: an engine reporting stopped is shown as stopped whatever
			// its started flag, started alone reads as running, and neither flag reads as
			// initialized.
			if (!oVE.started() && !oVE.stopped())
			{
				sState = "initialized";
			}
			else if (oVE.started() && !oVE.stopped())
			{
				sState = "running";
			}
			else if (oVE.stopped())
			{
				sState = "stopped";
			}
			else
			{
				sState = "unknown";
			}
			
			System.String sConnState;
			
			// Status codes 1, 2 and 3 map to open, closed and in recovery; any other code prints
			// as unknown.
			switch (oVE.getConnectionStatus())
			{
				
				case 1: 
					sConnState = "open";
					break;
				
				
				case 2: 
					sConnState = "closed";
					break;
				
				
				case 3: 
					sConnState = "in recovery";
					break;
				
				
				default: 
					sConnState = "unknown";
					break;
				
			}
			
			oBuff.Append("                   Name : " + oVE.PRO_sName + "\n");
			oBuff.Append("                 Device : " + oVE.PRO_sDevice + "\n");
			oBuff.Append("     StreamEngine State : " + sState + "\n");
			oBuff.Append("          Channel State : " + sConnState + "\n");
			
			if (oVE.PRO_bAutoResume)
			{
				oBuff.Append("   Auto resume requests : yes\n");
			}
			else
			{
				oBuff.Append("   Auto resume requests : no\n");
			}
			
			if (oVE.inQuietMode())
			{
				oBuff.Append("             Quiet Mode : enabled\n");
			}
			else
			{
				oBuff.Append("             Quiet Mode : disabled\n");
			}
			
			// A null group still prints the label, with nothing after it.
			if (oVE.PRO_sHotSpareGrp == null)
			{
				oBuff.Append("        Hot Spare Group :\n");
			}
			else
			{
				oBuff.Append("        Hot Spare Group : " + oVE.PRO_sHotSpareGrp + "\n");
			}
			
			oBuff.Append("\n");
			
			System.String sCount;
			
			sCount = (oVE.PRO_lWatchesAdded).ToString();
			oBuff.Append("        Watches Added : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			sCount = (oVE.PRO_lWatchesRemoved).ToString();
			oBuff.Append("      Watches Removed : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			// The current watch and request counts come from the live collection sizes, not from
			// the added and removed totals printed above them.
			sCount = (oVE.PRO_oWatches.Count).ToString();
			oBuff.Append("      Current Watches : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			oBuff.Append("\n");
			
			sCount = (oVE.PRO_lRequestsAdded).ToString();
			oBuff.Append("       Requests Added : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			sCount = (oVE.PRO_lRequestsRemoved).ToString();
			oBuff.Append("     Requests Removed : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			sCount = (oVE.PRO_oOtherRqs.Count).ToString();
			oBuff.Append("     Current Requests : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			oBuff.Append("\n");
			
			sCount = (oVE.PRO_lFiltersAdded).ToString();
			oBuff.Append("        Filters Added : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			sCount = (oVE.PRO_lFiltersRemoved).ToString();
			oBuff.Append("      Filters Removed : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			// No current filter count is stored; it is derived as added minus removed, so 7 added
			// and 2 removed prints 5.
			sCount = System.Convert.ToString(oVE.PRO_lFiltersAdded - oVE.PRO_lFiltersRemoved);
			oBuff.Append("      Current Filters : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			oBuff.Append("\n");
			
			sCount = (oVE.PRO_lSvcsRegistered).ToString();
			oBuff.Append("  Requests Registered : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			sCount = (oVE.PRO_lSvcsUnregistered).ToString();
			oBuff.Append("Requests Unregistered : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			oBuff.Append("\n");

			sCount = System.Convert.ToString(oVE.PRO_iTraceLevel);
			oBuff.Append("          Trace level : " + OMMisc.OMrightAdjust(sCount, 12) + "\n");
			
			OMPage.appendText(oWriteMsg, oOutNm, oBuff.ToString());
		}
	}
}
