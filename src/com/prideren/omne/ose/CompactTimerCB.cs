using System;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	
	/// <summary> Class for th timer callback that compacts polled watches.
	/// 
	/// </summary>
	
public class CompactTimerCB : OMTimerCallback
{
    public void OMcall(String sDeviceName, object oContext)
    {
        OmneStreamEngine oVE = (OmneStreamEngine) oContext;

        System.Collections.IList oList;
        int iLength;
        lock (oVE)
        {
            // Copy the polled watches under the engine lock so notifyPolled runs without holding
            // it; watches added later miss this pass.
            oList = new System.Collections.ArrayList(oVE.PRO_oPolledWatches);
            iLength = oList.Count;
        }
        /* now do the compacts */
        for (int i = 0; i < iLength; i++)
        {
            ((WatchInfo)oList[i]).notifyPolled();
        }
    }
}
}
