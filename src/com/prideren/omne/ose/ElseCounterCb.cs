using System;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	
	/// <summary> Class to manage tallying of ignored filter matches in a WatchInfo.
	/// </summary>
	public class ElseCounterCb:WatchCb
	{
		/// <summary> Method which responds by 'incing' the counter for the event.
		/// </summary>
		public  void  notify(OMNM oNm, int iType, WatchInfo oWatch, Object oContext)
		{
			((ElseCounter) oContext).inc(oNm);
		}
	}
}
