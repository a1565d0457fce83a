/*
 * Counts the messages and bytes that arrive on one watch. It keeps a running total, and when any
 * subscription field has zero-length data it also keeps a separate tally for each distinct set of
 * subscribed field values. The constructor decides once whether the per-key table exists. inc adds
 * each message to the total and, if the table exists, to the entry keyed by getKey(OMNM). The
 * keyed query overloads rebuild the same key text from caller strings, so the two getKey forms
 * must stay in step. reset restarts both the counts and the clock that rate and ToString divide
 * by.
 */
namespace com.prideren.omne.ose
{
	using OMErrors = com.prideren.omne.om.OMErrors;
	using OMField = com.prideren.omne.om.OMField;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMPrimal = com.prideren.omne.om.OMPrimal;
	using System;

	public class ElseCounter : OMPrimal
	{

	  internal WatchInfo PRO_oWatch;
	  internal ElseMeter PRO_oMeter;
	  /// <summary>
	  /// Created only when some subscription has zero-length data, and null otherwise. Its keys are
	  /// the strings built by getKey, and each value is that key's own meter.
	  /// </summary>
	  internal System.Collections.IDictionary PRO_oCounters; // <String, ElseMeter>
	  /// <summary>
	  /// Set once at construction and only displayed by ToString; the rates use PRO_oResetTime
	  /// instead.
	  /// </summary>
	  internal DateTime PRO_oStartTime;
	  /// <summary>
	  /// Start of the current counting period; rate and ToString divide the counts by the seconds
	  /// elapsed since this time.
	  /// </summary>
	  internal DateTime PRO_oResetTime;

	  protected internal ElseCounter(WatchInfo oWatch)
	  {
		PRO_oWatch = oWatch;
		PRO_oStartTime = System.DateTime.Now;
		PRO_oResetTime = System.DateTime.Now;

		// hack: if a subscription has a zero length data value, then
		// there will be multiple messages on a single watch.
		foreach (OMField oField in PRO_oWatch.getSubscriptions())
		{
		  // One zero-length field is enough to turn on per-key counting, so the loop stops at the
		  // first one it finds.
		  if (oField.OMgetCurLen() == 0)
		  {
			PRO_oCounters = new System.Collections.Hashtable();
			break;
		  }
		}
		PRO_oMeter = new ElseMeter();
	  }

	  public void inc(OMNM oNm)
	  {

		if (PRO_oCounters != null)
		{
		  ElseMeter oMeter;
		  // Builds the key from this message's values for the subscribed fields, in subscription
		  // order; fields 5 and 9 carrying A and B give "5=A 9=B " with a trailing space.
		  string sKey = getKey(oNm);

		  // The first message for a key creates its meter, so there is exactly one entry per
		  // distinct key seen since the last reset.
		  if ((oMeter = (ElseMeter)PRO_oCounters[sKey]) == null)
		  {
			oMeter = new ElseMeter();
			PRO_oCounters[sKey] = oMeter;
		  }

		  oMeter.PRO_lMsgs++;
		  oMeter.PRO_lBytes = oMeter.PRO_lBytes + oNm.OMgetCurMsgLen();
		}

		// The total is updated whether or not per-key counting is on, so it always equals the sum
		// of all keyed entries.
		PRO_oMeter.PRO_lMsgs++;
		PRO_oMeter.PRO_lBytes = PRO_oMeter.PRO_lBytes + oNm.OMgetCurMsgLen();
	  }

	  public long messages()
	  {
		return PRO_oMeter.PRO_lMsgs;
	  }

	  public long messages(string[] asKeys)
	  {

		// Stays -1 when per-key counting is on but no message has arrived for that key yet. When
		// counting is off, the keys are ignored and the overall total is returned.
		long lRet = -1;

		if (PRO_oCounters != null)
		{
		  // getKey raises a protocol error when asKeys has a different length from the
		  // subscription list.
		  string sKey = getKey(asKeys);

		  ElseMeter oMeter = (ElseMeter)PRO_oCounters[sKey];

		  if (oMeter != null)
		  {
			lRet = oMeter.PRO_lMsgs;
		  }
		}
		else
		{
		  lRet = PRO_oMeter.PRO_lMsgs;
		}

		return lRet;
	  }

	  public long bytes()
	  {
		return PRO_oMeter.PRO_lBytes;
	  }

	  public long bytes(string[] asKeys)
	  {

		long lRet = -1;

		if (PRO_oCounters != null)
		{
		  string sKey = getKey(asKeys);

		  ElseMeter oMeter = (ElseMeter)PRO_oCounters[sKey];

		  if (oMeter != null)
		  {
			lRet = oMeter.PRO_lBytes;
		  }
		}
		else
		{
		  lRet = PRO_oMeter.PRO_lBytes;
		}

		return lRet;
	  }

	  public double msgRate()
	  {
		return rate(PRO_oMeter.PRO_lMsgs);
	  }

	  public double msgRate(string[] asKeys)
	  {
		return rate(messages(asKeys));
	  }

	  public double byteRate()
	  {
		return rate(PRO_oMeter.PRO_lBytes);
	  }

	  public double byteRate(string[] asKeys)
	  {
		return rate(bytes(asKeys));
	  }

	  public void reset()
	  {
		PRO_oResetTime = DateTime.Now;
		// Replacing the meter and the table drops every count. The start time is kept, so ToString
		// still reports the time since construction.
		PRO_oMeter = new ElseMeter();

		if (PRO_oCounters != null)
		{
		  // Recreated only when it already existed, so reset never turns per-key counting on or
		  // off.
		  PRO_oCounters = new System.Collections.Hashtable();
		}
	  }

	  public override string ToString()
	  {

		System.Text.StringBuilder oDump = new System.Text.StringBuilder();
		System.Text.StringBuilder oKey = new System.Text.StringBuilder();
		OMField[] aoKeys;
		ElseMeter oMeter;
		System.Collections.IList oList;
		string sKey;
		System.DateTime oNow = System.DateTime.Now;

		aoKeys = PRO_oWatch.getSubscriptions();

		int i;
		double dSeconds, dMsgRate, dByteRate;
		long lSeconds, lMillis;
		// Builds a display-only key such as "5<A>.9<>" from each subscription's field id and data,
		// with the data left out when empty. This differs from the "fid=value " form used as the
		// table key.
		for (i = 0; i < aoKeys.Length; i++)
		{
		  oKey.Append(aoKeys[i].OMgetFieldId());
		  oKey.Append("<");
		  if (aoKeys[i].OMgetCurLen() > 0)
		  {
			oKey.Append(aoKeys[i].OMgetDataString());
		  }
		  oKey.Append(">");
		  if (i < aoKeys.Length - 1)
		  {
			oKey.Append(".");
		  }
		}

		sKey = oKey.ToString();

		TimeSpan totalTime = oNow.Subtract(PRO_oStartTime);
		TimeSpan resetTime = oNow.Subtract(PRO_oResetTime);

		oDump.Append("     Key : " + sKey + "\n");
		// Whole seconds computed from the tick difference to the epoch; lMillis then supplies the
		// three-digit fraction.
		lSeconds = (PRO_oStartTime.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
		lMillis = PRO_oStartTime.Millisecond;
		oDump.Append(" Started : " + lSeconds + ".");
		oDump.Append("" + lMillis.ToString("000"));
		// Elapsed time is printed as whole seconds plus its millisecond part, so 75.5 seconds
		// appears as "75.500".
		oDump.Append(" (" + (long)totalTime.TotalSeconds + ".");
		oDump.Append(totalTime.Milliseconds.ToString("000"));
		oDump.Append(" seconds ago)\n");

		lSeconds = (PRO_oResetTime.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
		lMillis = PRO_oResetTime.Millisecond;
		oDump.Append("   Reset : " + lSeconds + ".");
		oDump.Append("" + lMillis.ToString("000"));
		oDump.Append(" (" + (long)resetTime.TotalSeconds + ".");
		oDump.Append(resetTime.Milliseconds.ToString("000"));
		oDump.Append(" seconds ago)\n");
		oDump.Append("\n");

		dSeconds = resetTime.TotalSeconds;
		// Zero elapsed time is treated as one second so the divisions below stay finite, whereas
		// rate() returns 0 in the same case.
		if (dSeconds == 0)
		{
		  dSeconds = 1;
		}

		if (PRO_oCounters == null)
		{
		  dMsgRate = PRO_oMeter.PRO_lMsgs / dSeconds;
		  dByteRate = PRO_oMeter.PRO_lBytes / dSeconds;

		  oDump.Append("Messages : " + string.Format("{0,12}", PRO_oMeter.PRO_lMsgs) + " ");
		  oDump.Append("(" + string.Format("{0,12:0.000}", dMsgRate) + " per sec)\n");
		  oDump.Append("   Bytes : " + string.Format("{0,12}", PRO_oMeter.PRO_lBytes) + " ");
		  oDump.Append("(" + string.Format("{0,12:0.000}", dByteRate) + " per sec)\n");

		}
		else
		{

		  // Snapshots the keys into a list so the loop can index them; row order follows the
		  // Hashtable's enumeration, not the order of arrival.
		  oList = new System.Collections.ArrayList(PRO_oCounters.Keys);

		  oDump.Append("    Messages       Messages          Bytes          Bytes         Key\n");
		  oDump.Append("                 per second                    per second\n");
		  oDump.Append("\n");
		  for (i = 0; i < oList.Count; i++)
		  {

			sKey = (string)oList[i];
			oMeter = (ElseMeter)PRO_oCounters[sKey];

			dMsgRate = oMeter.PRO_lMsgs / dSeconds;
			dByteRate = oMeter.PRO_lBytes / dSeconds;

			oDump.Append(string.Format("{0,12}   {1,12:0.000}   {2,12}   {3,12:0.000}    ", oMeter.PRO_lMsgs, dMsgRate, oMeter.PRO_lBytes, dByteRate));
			oDump.Append(sKey);
			oDump.Append("\n");
		  }

		  // The Total row comes from the overall meter, which matches the sum of the rows above
		  // because inc and reset always update both.
		  dMsgRate = PRO_oMeter.PRO_lMsgs / dSeconds;
		  dByteRate = PRO_oMeter.PRO_lBytes / dSeconds;

		  oDump.Append("\n");
		  oDump.Append(string.Format("{0,12}   {1,12:0.000}   {2,12}   {3,12:0.000}    ", PRO_oMeter.PRO_lMsgs, dMsgRate, PRO_oMeter.PRO_lBytes, dByteRate));
		  oDump.Append("Total");
		  oDump.Append("\n");
		}

		return oDump.ToString();
	  }

	  private double rate(long lVal)
	  {

		System.DateTime oNow = System.DateTime.Now;

		TimeSpan oReset = oNow.Subtract(PRO_oResetTime);

		// Counts are divided by the seconds since the last reset, so 500 messages over 2.5 seconds
		// give 200.
		double dRet = oReset.TotalSeconds;
		if (dRet == 0)
		{
		  return 0;
		}

		return lVal / dRet;
	  }

	  private string getKey(OMNM oNm)
	  {

		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		int iFid;
		string sVal;

		foreach (OMField oField in PRO_oWatch.getSubscriptions())
		{
		  iFid = oField.OMgetFieldId();
		  // Reads each subscribed field from the incoming message with 0 as the second argument.
		  sVal = oNm.OMgetDataString(iFid, 0);
		  sb.Append(iFid + "=" + sVal + " ");
		}

		return sb.ToString();
	  }

	  private string getKey(string[] asKeys)
	  {

		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		OMField[] aoFids = PRO_oWatch.getSubscriptions();
		int iFid;
		string sVal;

		if (aoFids.Length != asKeys.Length)
		{
		  throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "getKey");
		}

		// Pairs caller values with subscription field ids by position, so asKeys must follow
		// getSubscriptions order to reproduce the key inc stored.
		for (int i = 0; i < asKeys.Length; i++)
		{
		  iFid = aoFids[i].OMgetFieldId();
		  sVal = asKeys[i];
		  sb.Append(iFid + "=" + sVal + " ");
		}

		return sb.ToString();
	  }
	}

}
