/*
 * Finds the engine's watches whose subscriptions match every criterion message added through
 * addSubscription. findWatches locks the engine and runs markWatches once per criterion.
 * Subscription matches raise a watch's mark and filter matches lower it. addMarked keeps the
 * watches whose mark equals the number of criteria, and clearMarked then sets every touched mark
 * back to zero. With no criteria, it instead returns the watches that share this finder's type and
 * request info.
 */
namespace com.prideren.omne.ose
{
	using OMErrors = com.prideren.omne.om.OMErrors;
	using OMField = com.prideren.omne.om.OMField;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMPrimal = com.prideren.omne.om.OMPrimal;
	using System.Text;

	public class WatchFinder : OMPrimal
	{
	  private int PRI_iType;
	  private RqInfo PRI_oInfo;
	  /// <summary>
	  /// Holds one criterion message per addSubscription call; its count is the mark a watch must
	  /// reach to be returned.
	  /// </summary>
	  private System.Collections.IList PRI_oMsgList;
	  /// <summary>
	  /// Every watch whose mark changed during the current query, repeats included, so that
	  /// clearMarked can zero them all.
	  /// </summary>
	  private System.Collections.IList PRI_oMarkList;
	  private long PRI_lQueries;
	  private long PRI_lWatchesFound;

	  public override string ToString()
	  {

		StringBuilder oDump = new StringBuilder();

		oDump.Append("  <WatchFinder> (" + GetHashCode() + ")" + "\n\n");

		if (PRI_iType == WatchInfo.WATCH_IMAGE)
		{
		  oDump.Append("Type : image" + "\n");
		}
		else if (PRI_iType == WatchInfo.WATCH_UPDATES)
		{
		  oDump.Append("Type : updates" + "\n");
		}
		else if (PRI_iType == WatchInfo.WATCH_IMAGE_AND_UPDATES)
		{
		  oDump.Append("Type : image and updates" + "\n");
		}
		else
		{
		  oDump.Append("Type : unknown" + "\n");
		}

		if (PRI_oInfo != null)
		{
		  oDump.Append("\n" + " <Request Info>" + "\n\n");
		  PRI_oInfo.OMdump(oDump);
		}

		oDump.Append("\n" + " <Match Criteria>" + "\n\n");
		for (int i = 0; i < PRI_oMsgList.Count; i++)
		{
		  ((OMNM)PRI_oMsgList[i]).OMdump(oDump);
		}

		oDump.Append("\n");
		oDump.Append("Queries : " + PRI_lQueries + "\n");
		oDump.Append("  Found : " + PRI_lWatchesFound + "\n");

		return oDump.ToString();
	  }

	  protected internal WatchFinder(int iType, RqInfo oInfo)
	  {

		PRI_iType = iType;
		PRI_oInfo = oInfo;
		PRI_oMsgList = new System.Collections.ArrayList();
		PRI_oMarkList = new System.Collections.ArrayList();

	  }

	  public void addSubscription(int[] aiFlds, string[] asData)
	  {

	if (aiFlds == null || asData == null)
	{
		throw OMErrors.OMcreate(11, this, "addSubscription");
	}

	if (aiFlds.Length != asData.Length)
	{
		throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "addSubscription");
	}

	for (int i = 0; i < aiFlds.Length; i++)
	{
		// Each field id must be in 0..MAX_FIELDS and outside both the reserved range and the
		// reserved list; otherwise a protocol error is raised before anything is stored.
		if (aiFlds[i] < 0 || aiFlds[i] > RqInfo.MAX_FIELDS)
		{
		  throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "addSubscription");
		}

		if (aiFlds[i] >= RqInfo.MNM_RSVD_MIN && aiFlds[i] <= RqInfo.MNM_RSVD_MAX)
		{
		  throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "addSubscription");
		}

		for (int j = 0; j < RqInfo.PRO_aiRsvd.Length; j++)
		{
		  if (aiFlds[i] == RqInfo.PRO_aiRsvd[j])
		  {
			throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "addSubscription");
		  }
		}
	}

	OMNM oNm = new OMNM();

	for (int i = 0; i < asData.Length; i++)
	{
	  // A null data entry adds only the field id to the criterion, with no value.
	  if (asData[i] != null)
	  {
		oNm.OMaddData(aiFlds[i], asData[i]);
	  }
	  else
	  {
		oNm.OMaddField(aiFlds[i]);
	  }
	}

	PRI_oMsgList.Add(oNm);
	  }

	  public System.Collections.IList findWatches(OmneStreamEngine oSe)
	  {

	System.Collections.IList oList = new System.Collections.ArrayList();

	PRI_oMarkList.Clear();

	// Holding the engine's lock keeps its tables and the watches' marks unchanged between marking
	// and clearing.
	lock (oSe)
	{

	  if (PRI_oMsgList.Count > 0)
	  {

		try
		{

		  for (int i = 0, imax = PRI_oMsgList.Count; i < imax; i++)
		  {
			markWatches(oSe, (OMNM)PRI_oMsgList[i]);
		  }

		}
		catch (System.Exception)
		{
		  // Resets the marks before rethrowing so a failed query leaves no nonzero mark behind for
		  // the next one.
		  clearMarked(oSe);
		  throw;
		}

		addMarked(oSe, oList);
		clearMarked(oSe);
	  }
	  else
	  {

		WatchInfo oInfo;

		for (int j = 0, jmax = oSe.PRO_oWatches.Count; j < jmax; j++)
		{
		  oInfo = (WatchInfo)oSe.PRO_oWatches[j];

		  // Request info is compared by reference, so only watches holding the same RqInfo
		  // instance match.
		  if (oInfo.PRO_iType == PRI_iType && oInfo.PRO_oRqInfo == PRI_oInfo)
		  {
			oList.Add(oInfo);
		  }
		}
	  }
	}

	PRI_lQueries++;
	PRI_lWatchesFound = PRI_lWatchesFound + oList.Count;

	return oList;
	  }

	  private void markWatches(OmneStreamEngine oSe, OMNM oNm)
	  {

		FilterInfo oInfo;
		WatchInfo oWatch;
		System.Collections.IList oList, oMarks, oWatchList;

		// Filter matches lower the mark. With two criteria, a watch matched by both subscriptions
		// but also by one filter ends at 1 and is not returned.
		if (oSe.PRO_oFilters.Count > 0)
		{

	  oMarks = oSe.PRO_oFilterSubs.OMmatch(oNm);

	  for (int i = 0, imax = oMarks.Count; i < imax; i++)
	  {

		oList = ((System.Collections.IList)oMarks[i]);

		for (int j = 0, jmax = oList.Count; j < jmax; j++)
		{
		  oInfo = (FilterInfo)oList[j];
		  oWatchList = oInfo.PRO_oWatchList;

		  for (int k = 0, kmax = oWatchList.Count; k < kmax; k++)
		  {
			oWatch = (WatchInfo)oWatchList[k];
			oWatch.PRO_iFindMark--;
			PRI_oMarkList.Add(oWatch);
		  }
		}
	  }
	}

		oMarks = oSe.PRO_oSubs.OMmatch(oNm);

		for (int i = 0, imax = oMarks.Count; i < imax; i++)
		{

	  oList = (System.Collections.IList)oMarks[i];

	  for (int j = 0, jmax = oList.Count; j < jmax; j++)
	  {
		oWatch = (WatchInfo)oList[j];
		// Each appearance in a matching subscription list raises the mark once.
		oWatch.PRO_iFindMark++;
		PRI_oMarkList.Add(oWatch);
	  }
	}

	  }

	  private void addMarked(OmneStreamEngine oSe, System.Collections.IList oList)
	  {

	WatchInfo oInfo;
	int iSize = PRI_oMsgList.Count;

	for (int i = 0, imax = PRI_oMarkList.Count; i < imax; i++)
	{
	  oInfo = (WatchInfo)PRI_oMarkList[i];

	  // With three criteria, a watch matched once per criterion reaches 3 and is kept. The
	  // Contains check drops repeats, since a watch can appear in the mark list several times.
	  if (oInfo.PRO_iFindMark == iSize)
	  {
		if (!oList.Contains(oInfo))
		{
		  oList.Add(oInfo);
		}
	  }
	}
	  }

	  private void clearMarked(OmneStreamEngine oSe)
	  {

		for (int i = 0, imax = PRI_oMarkList.Count; i < imax; i++)
		{
	  ((WatchInfo)PRI_oMarkList[i]).PRO_iFindMark = 0;
	}
	  }

	}

}
