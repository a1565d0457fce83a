using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Class to respond to request timeout closes for system requests
	/// (immediate watches).
	/// </summary>
	
	public class RqTimeOutHandler:com.prideren.omne.om.Observer
	{
		/// <summary> Method to handle updates from an Observable Request.
		/// 
        /// This method should <b>NEVER</b> throw an exception.
		/// </summary>
		public void  update(com.prideren.omne.om.Observable oRq, object oArg)
		{
			// The request timed out, so the callback gets no response and no data; an OMException
			// from it is swallowed so update does not throw.
			OMRequest oRequest = (OMRequest) oRq;
			RqCb oCallback = (RqCb) oArg;
			
			try
			{
				oCallback.notify(oRequest, null, null);
			}
			catch (OMException)
			{
			}
		}
	}
}
