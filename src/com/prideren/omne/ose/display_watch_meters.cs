/*
 * A page that renders a fixed-width table with one row per watch, in the order of the engine's
 * watch list. Each row gives the watch's position in that list, its polled or async mode, whether
 * it is activated, and six counters. The position shown is the same index that enable_watch uses
 * to pick a watch from getWatchList.
 */
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Command to display watch meter information.
	/// </summary>
	public class display_watch_meters : OmneStreamEnginePage
	{
        public display_watch_meters()
        {
            OMsetHelp("MNM_OMNESTREAMENGINE_NAME 1 data");
        }

		public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, 
                OMNM oReadNM, 
				OMMessage oWriteMsg, System.String sLang)
		{
			OmneStreamEngine oVE = getEngine(oVerse, oReadNM);
			System.Collections.IList oWatchList = oVE.getWatchList();
			OMNM oOutNm = new OMNM();

            System.Text.StringBuilder oBuff = new System.Text.StringBuilder();
			oBuff.Append("\n");
			// The header spacing is matched by hand to the cell widths built in the loop below, so
			// a width change there needs the same change here.
			oBuff.Append("Watch #    Mode    Active   Images       Updates        Merged       Pending         Fired       Ignored");
			oBuff.Append("\n");
			oBuff.Append("\n");
			
			for (int i = 0; i < oWatchList.Count; i++)
			{
				WatchInfo oWatch = (WatchInfo) oWatchList[i];
				
				oBuff.Append(OMMisc.OMrightAdjust((System.Convert.ToString(i)), 7));
				
				// The mode and activation cells are literal eight-character strings, such as "
				// polled" and "      no", which keeps those columns aligned without a padding
				// call.
				if (oWatch.PRO_bPolled)
				{
					oBuff.Append("  polled");
				}
				else
				{
					oBuff.Append("   async");
				}
				
				if (oWatch.isActivated())
				{
					oBuff.Append("     yes");
				}
				else
				{
					oBuff.Append("      no");
				}
				
				oBuff.Append(OMMisc.OMrightAdjust(
					(System.Convert.ToString(oWatch.PRO_lImages)), 11));
				
				oBuff.Append("  ");
				
				oBuff.Append(OMMisc.OMrightAdjust(
					(System.Convert.ToString(oWatch.PRO_lUpdates)), 12));
				oBuff.Append("  ");
				
			
				oBuff.Append(OMMisc.OMrightAdjust(
					(System.Convert.ToString(oWatch.PRO_lMergedUpdates)), 12));
				oBuff.Append("  ");
				
				
				// The Pending column shows PRO_lCurMerged, and the Fired column after it shows
				// PRO_lCallbackFired.
				oBuff.Append(OMMisc.OMrightAdjust(
					(System.Convert.ToString(oWatch.PRO_lCurMerged)), 12));
				oBuff.Append("  ");
				
				
				oBuff.Append(OMMisc.OMrightAdjust(
					(System.Convert.ToString(oWatch.PRO_lCallbackFired)), 12));
				oBuff.Append("  ");
				
				oBuff.Append(OMMisc.OMrightAdjust(
					(System.Convert.ToString(oWatch.PRO_lIgnored)), 12));
				oBuff.Append("  ");
				
				oBuff.Append("\n");
			}
			
			OMPage.appendText(oWriteMsg, oOutNm, oBuff.ToString());
		}
    }
}
