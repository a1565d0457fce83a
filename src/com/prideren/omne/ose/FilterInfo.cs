using System;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Class for containing the keys and count of WatchInfos
	/// associated with a watch on filter events.
	/// </summary>
	
public class FilterInfo : OMPrimal
{
	protected internal OMSubscriptions PRO_oFilterSubs;
	protected internal System.Collections.IList PRO_oKeysList;
	protected internal System.Collections.IList PRO_oWatchList;
	protected internal long PRO_lMatches;
	protected internal int PRO_iAssocWatches;
	
	/// <summary>
	/// The subscription table is shared with the engine and every other filter it created, which is
	/// why add() and delete() lock it.
	/// </summary>
	protected internal FilterInfo(OMSubscriptions oFilterSubs)
	{
		PRO_oFilterSubs = oFilterSubs;
		PRO_oKeysList = new System.Collections.ArrayList();
		PRO_oWatchList = new System.Collections.ArrayList();
		PRO_lMatches = 0;
		PRO_iAssocWatches = 0;
	}
	
	/// <summary> Method to add filter keys to this filter.
	/// 
	/// </summary>
	/// <precondition> aiFlds != null
	/// 
	/// aiData != null
	/// 
	/// aiFldd.length = aiData.length
	/// 
	/// </precondition>
	public  void  add(int[] aiFlds, System.String[] asData)
	{
		// Null arrays throw 11; arrays of differing length throw OM_PROTOCOL.
		if ((aiFlds == null) || (asData == null))
		{
			throw OMErrors.OMcreate(11, this, "add");
		}
		
		if (aiFlds.Length != asData.Length)
		{
			throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "add");
		}
		
		OMField[] oFlds = new OMField[aiFlds.Length];
		System.Collections.IList l;
		
		for (int i = 0; i < aiFlds.Length; i++)
		{
			// A null datum makes a field-only key.
			if (asData[i] == null)
			{
				oFlds[i] = new OMField(aiFlds[i]);
			}
			else
			{
				oFlds[i] = new OMField(aiFlds[i], asData[i]);
			}
		}
		
		lock(PRO_oFilterSubs)
		{
			// Each key set maps to a list of the filters that added it. Adding the same set twice
			// from one filter throws 8.
			l = (System.Collections.IList) PRO_oFilterSubs.OMfind(oFlds);
			
			if (l != null)
			{
				if (l.Contains(this))
				{
					throw OMErrors.OMcreate(8, this, "add");
				}
			}
			else
			{
				l = new System.Collections.ArrayList();
				PRO_oFilterSubs.OMadd(oFlds, l);
			}
		
			l.Add(this);
		}
		// Recorded so delete() can take this filter out of every list it joined.
		PRO_oKeysList.Add(oFlds);
	}
	
	/// <summary> Method to detach this filter from all WatchInfos that refer to it.
	/// 
	/// </summary>
	public  void  detachAll()
	{
		if (PRO_iAssocWatches == 0)
		{
			return ;
		}
		
		/* concurrent access by detach and watch dump is prevented
		* by locks contained in the WatchInfo
		*/
			
			WatchInfo oWatch;
			int i = 0;
            // The count is fixed at the start. Index 0 is read each pass because detaching a watch
            // takes it out of PRO_oWatchList, and the next one moves up.
            int iMax = this.PRO_oWatchList.Count;
			for (; i < iMax; i++)
			{
				oWatch = (WatchInfo) PRO_oWatchList[0];
				oWatch.detachFilter(this);
			}
		}
	
	/// <summary> Method to answer whether or not ths filter matches a WatchInfo.
	/// 
	/// </summary>
	/// <precondition> oWatch != null
	/// 
	/// </precondition>
	public  bool isAttached(WatchInfo oWatch)
	{
		if (oWatch == null)
		{
			throw OMErrors.OMcreate(11, this, "isAttached");
		}
		
		/* concurrent access prevented externally by the lock
		* in WatchInfo.addFilter and WatchInfo.removeFilter
		*/
		
		if (PRO_oWatchList.Contains(oWatch))
		{
			return true;
		}
		
		return false;
	}
	
    /// <summary>
    /// Debugging method to write the filter to standard out.
    /// </summary>
    public  void  OMdump()
	{
            System.Text.StringBuilder oBuffer = new System.Text.StringBuilder();
		
		OMdump(oBuffer);
			
			System.Console.Out.WriteLine(oBuffer.ToString());
		}
	
	/// <summary> Method to dump the FilterInfo to a supplied buffer.
	/// 
	/// </summary>
	/// <precondition> oBuffer <> null
	/// 
	/// </precondition>
	public  void  OMdump(System.Text.StringBuilder oBuffer)
	{
		
		OMField[] oFlds;
		int iPass = 0;
		
		oBuffer.Append("           Matches : " + PRO_lMatches + "\n");
		oBuffer.Append("Associated Watches : " + PRO_iAssocWatches + "\n");
		oBuffer.Append("              Keys : ");
		
		for (int i = 0; i < PRO_oKeysList.Count; i++)
		{
			oFlds = (OMField[]) PRO_oKeysList[i];
			
			if (iPass > 0)
			{
				oBuffer.Append("                     ");
			}
			
                    for (int j = 0; j < oFlds.Length; j++)
			{
				// Keys print as "fid 1 data" when they carry data, or "fid 0" when the field
				// matches any value.
				if (oFlds[j].OMgetDataString().Length != 0)
				{
					oBuffer.Append(oFlds[j].OMgetFieldId() + " 1 " + oFlds[j].OMgetDataString() + " ");
				}
				else
				{
					oBuffer.Append(oFlds[j].OMgetFieldId() + " 0 ");
				}
			}
			
			iPass++;
			oBuffer.Append("\n");
		}
		
		oBuffer.Append("\n\n");
		oBuffer.Append("Watches : ");
		
		for (int i = 0; i < PRO_oWatchList.Count; i++)
		{
			// Watches are identified only by hash code.
			oBuffer.Append("#" + PRO_oWatchList[i].GetHashCode() + " ");
		}
		
		oBuffer.Append("\n\n");
	}
    /// <summary> Method to delete a filter from the system.
	/// 
	/// This method is synchronized against the filter subscriptions.
	/// </summary>
	
	protected internal  void  delete()
	{
			OMField[] oFlds;
			System.Collections.IList l;
			int i = 0;
            int iMax = this.PRO_oKeysList.Count;
			
		lock(PRO_oFilterSubs)
		{
			for (; i < iMax; i++)
			{
				oFlds = (OMField[]) PRO_oKeysList[i];
				l = (System.Collections.IList) PRO_oFilterSubs.OMfind(oFlds);
				
				// The list exists because add() created it for these same keys.
				l.Remove(this);
				
				// An empty list is dropped, so the table holds no key set without a filter.
				if (l.Count == 0)
				{
					PRO_oFilterSubs.OMremove(oFlds);
				}
			}
		}
	}
    /// <summary> Method to attach a WatchInfo to this filter.
    /// 
    /// Access to this method is protected as it is package access to called
    /// only by the Watch to effect filter attachments.  The reason there
    /// are no synchronized parts is because the methods that invoke this
    /// method are synchronized on the OmneStreamEngine, so there is a protective
    /// synchronization layer above this method already.
    /// 
    /// </summary>
    /// <precondition> oWatch <> null
    /// 
    /// !this.isAttached (oWatch)
    /// 
    /// </precondition>
	
	protected internal  void  attach(WatchInfo oWatch)
	{
		/*
		* this method should never be invoked when the watch is
		* associated.  if it is, we have a coding error.  investigate in
		* debug mode.
		*/
		
		if (PRO_oWatchList.Contains(oWatch))
		{
			throw OMErrors.OMcreate(8, this, "attach");
		}
		
		// PRO_iAssocWatches moves with the list; the engine refuses to remove a filter while it is
		// above zero.
		PRO_oWatchList.Add(oWatch);
		PRO_iAssocWatches++;
	}
	
    /// <summary> Method to detach a WatchInfo from this filter.
    /// 
    /// Access to this method is protected as it is package access to called
    /// only by the WatchInfo to effect filter detachments.  The reason there
    /// are no synchronized parts is because the methods that invoke this
    /// method are synchronized on the OmneStreamEngine, so there is a protective
    /// synchronization layer above this method already.
    /// 
    /// </summary>
    /// <precondition> oWatch <> null
    /// 
    /// this.isAttached (oWatch)
    /// 
    /// </precondition>
	
	protected internal  void  detach(WatchInfo oWatch)
	{
		/*
		* this method should never be invoked when the watch is not
		* associated.  if it is, we have a coding error.  investigate in
		* debug mode.
		*/
		
		if (!PRO_oWatchList.Contains(oWatch))
		{
			throw OMErrors.OMcreate(7, this, "detach");
		}
		
		PRO_oWatchList.Remove(oWatch);
		PRO_iAssocWatches--;
    }
}
}
