/*
 * Page that selects one watch by the required index parameter, counted from zero in the engine's
 * watch list, and hands it to the engine's setAsync.
 */
using System;
using System.Collections;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
public class set_watch_async : OmneStreamEnginePage
{
    public set_watch_async()
  {
    OMsetHelp(
              "MNM_OMNESTREAMENGINE_NAME 1 data MNM_INDEX_FIELD 1 data + \n"
    );
  }

  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
  {
    OmneStreamEngine oSe = getEngine(oVerse, oReadNM);
    int iIndex = OMPage.getParamInt(oReadNM, OmneStreamEngineCmd.OM_DICT_INDEX_FIELD);
    IList oWatches = oSe.getWatchList();
    // Any index outside 0 to Count-1 is a protocol error; with five watches, index 5 fails because
    // the last valid index is 4.
    if (iIndex < 0 || iIndex >= oWatches.Count)
    {
      throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "set_watch_async");
    }

    oSe.setAsync((WatchInfo)oWatches[iIndex]);
  }
}
}
