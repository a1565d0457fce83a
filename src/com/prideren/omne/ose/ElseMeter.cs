/*
 * A mutable pair of message and byte counters that ElseCounter updates directly.
 */
namespace com.prideren.omne.ose
{
	internal class ElseMeter
	{
	  internal long PRO_lMsgs;
	  internal long PRO_lBytes;

	  public ElseMeter()
	  {
		PRO_lMsgs = 0;
		PRO_lBytes = 0;
	  }
	}

}
