/*
 * Page that calls resetMeters on every watch in the engine's watch list, in list order, writing
 * nothing to the reply.
 */
using System.Collections;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
public class reset_watch_meters : OmneStreamEnginePage
{
    public reset_watch_meters()
  {
  }

  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
  {
    OmneStreamEngine oSe = getEngine(oVerse, oReadNM);
    IList oWatches = oSe.getWatchList();
    for (int i = 0; i < oWatches.Count; i++)
    {
      ((WatchInfo)oWatches[i]).resetMeters();
    }
  }
}
}
