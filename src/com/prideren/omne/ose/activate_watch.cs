/*
 * Activates one watch of the stream engine named in the request, chosen by its position in the
 * engine's watch list.
 */
using com.prideren.omne.om;
namespace com.prideren.omne.ose
{
    public class activate_watch : OmneStreamEnginePage
    {
        public activate_watch()
        {
            OMsetHelp("MNM_OMNESTREAMENGINE_NAME 1 data MNM_INDEX_FIELD 1 data + \n");
        }
        public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
        {
            OmneStreamEngine oEngine = getEngine(oVerse, oReadNM);
            int iIndex = OMPage.getParamInt(oReadNM, OmneStreamEngineCmd.OM_DICT_INDEX_FIELD);

            System.Collections.IList theWatchList = oEngine.getWatchList();
            // The index must name an existing entry: with three watches, 0 to 2 pass, while -1 or
            // 3 raise a protocol error.
            if (iIndex < 0 || iIndex >= theWatchList.Count)
            {
                throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "activate_watch");
            }

            oEngine.activateWatch((WatchInfo) theWatchList[iIndex]);
        }
    }
}
