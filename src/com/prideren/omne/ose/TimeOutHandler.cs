using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Class to respond to a timeout of a delayed watch deactivation request
	/// on a WatchInfo.
	/// </summary>

public class TimeOutHandler: com.prideren.omne.om.Observer
{
    public TimeOutHandler()
	{
	}
	
	/// <summary> Method to handle updates from an Observable Request.
	/// 
    /// This method should <b>NEVER</b> throw an exception.
	/// </summary>
	public void  update(com.prideren.omne.om.Observable oRq, object oArg)
	{
			OMRequest oRequest = (OMRequest) oRq;
			// The request's context must be the WatchInfo whose delayed deactivation timed out;
			// any other context fails this cast.
			WatchInfo oWatch = (WatchInfo) oRequest.OMgetContext();
			oWatch.notifyTimeOut();
        }
    }
}
