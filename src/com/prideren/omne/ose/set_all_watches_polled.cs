/*
 * Sets every watch in the named engine's list to polled.
 */
using com.prideren.omne.om;
namespace com.prideren.omne.ose
{
    public class set_all_watches_polled : OmneStreamEnginePage
    {
        public set_all_watches_polled()
        {
        }
        public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
        {
            OmneStreamEngine oEngine = getEngine(oVerse, oReadNM);

            System.Collections.IList theWatchList = oEngine.getWatchList();
            for (int i = 0; i < theWatchList.Count; i++)
            {
                // Watches that are already polled are skipped, so setPolled is called only for the
                // rest.
                if (!((WatchInfo)theWatchList[i]).isPolled()) oEngine.setPolled((WatchInfo)theWatchList[i]);
            }
        }
    }
}
