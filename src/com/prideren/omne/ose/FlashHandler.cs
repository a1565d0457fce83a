using System;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Class to handle callouts from a Flasher and give proper notifications
	/// should that Flasher be needed.
	/// </summary>
	
public class FlashHandler : Observer
{
    private OmneStreamEngine PRI_oVE;

    public FlashHandler(OmneStreamEngine oVE)
    {
        PRI_oVE = oVE;
    }
	
	/// <summary> Method to handle a callout from an Observable Request.
	/// 
    /// This method should <b>NEVER</b> throw an exception.
	/// </summary>
	public void  update(com.prideren.omne.om.Observable oRq, object oArg)
	{
			/* check to see if we can schedule another flash or if it's too
			 * late...we will give it a 10 MS buffer
			 */
			
		Flasher oFlasher = (Flasher) oRq;
			WatchInfo oWatch = (WatchInfo) oArg;
			
			// Milliseconds since DateTime.UnixEpoch, compared with the watch's last message time.
			// With a 2000 ms interval and the last message 1995 ms ago, 1995 > 1990, so flashing
			// stops and nothing is rescheduled.
			long lNow = (System.DateTime.Now.Ticks - System.DateTime.UnixEpoch.Ticks) / System.TimeSpan.TicksPerMillisecond;
			
			if (lNow - oWatch.PRO_lLastMsg > oWatch.PRO_lFlashInterval - 10)
			{
				oWatch.notifyFlashOff();
				return ;
			}
		
		// Toggled first, then queued again below.
		oWatch.PRO_oFlasher.change();
		
		/* get the flashing ball rolling...again */
		
		try
		{
                    // Queued one interval ahead; an OMException is swallowed to keep the no-throw
                    // rule.
                    PRI_oVE.PRO_oCallOut.OMinsert(oWatch.PRO_oFlasher, oWatch, false,
				oWatch.PRO_lFlashInterval);
			
		}
		catch (OMException)
		{
		}
	}
}
}
