/*
 * Base class for command pages that act on a named stream engine. It places every page in one
 * category, and getEngine resolves the engine named in the request message from objects stored in
 * the verse.
 */
namespace com.prideren.omne.ose
{
	using OMErrors = com.prideren.omne.om.OMErrors;
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMNM = com.prideren.omne.om.OMNM;
	using OMPage = com.prideren.omne.om.OMPage;

	public abstract class OmneStreamEnginePage : OMPage
	{

	  public OmneStreamEnginePage() : base()
	  {
		this.PRO_sCategory = "OmneStreamEngine.NET";
	  }

	  /// <summary>
	  /// Get OmneStreamEngine stored in Verse
	  /// </summary>
	  protected internal OmneStreamEngine getEngine(OMNEVerse oVerse, OMNM oNm)
	  {

		OmneStreamEngine oSe;
		object o;
		string sEngine = getParam(oNm, OmneStreamEngineCmd.OM_DICT_OMNESTREAMENGINE);

		// Engines are stored under "<name>:OmneStreamEngine". A missing entry raises error 7, and
		// an entry of another type raises a protocol error.
		o = oVerse.OMfetchObject(sEngine + ":" + "OmneStreamEngine");

		if (o == null)
		{
		  throw OMErrors.OMcreate(7, this, "getEngine");
		}

		try
		{
		  oSe = (OmneStreamEngine)o;
		}
		catch (System.InvalidCastException)
		{
		  throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "getEngine");
		}

		return oSe;
	  }
	}

}
