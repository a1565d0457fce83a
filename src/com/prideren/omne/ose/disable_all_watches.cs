/*
 * An engine page that walks the engine's watch list and calls disable on each watch in list order,
 * writing nothing to the output message.
 */
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Command to disable all watches.
	/// </summary>
	public class disable_all_watches : OmneStreamEnginePage
	{
		public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, 
                OMNM oReadNM, 
				OMMessage oWriteMsg, System.String sLang)
		{
			OmneStreamEngine oVE = getEngine(oVerse, oReadNM);
			System.Collections.IList oWatchList = oVE.getWatchList();

			for (int i = 0; i < oWatchList.Count; i++)
			{
				WatchInfo oWatch = (WatchInfo) oWatchList[i];
				
				oWatch.disable();
			}
		}
	}
}
