/*
 * Holds a service name, a page name and a forwarding rule. The constructor checks them once,
 * nothing in the class changes them afterwards, and the three getters return them as stored.
 */
using System;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> Class for containing service/page info for a RqInfo
	/// atop a watch or system request.
	/// </summary>
	
public class RegInfo
{
    private String PRI_sSrvc;
    private String PRI_sPage;
    private int PRI_iRule;
    public RegInfo(String sSrvc, String sPage, int iRule)
    {
        // Rejects a null service or page, and any rule other than the three OmneStreamEngine
        // forwarding constants; an empty string for either name still passes.
        if (sSrvc == null || sPage == null || (iRule != OmneStreamEngine.FORWARD_ALL && iRule != OmneStreamEngine.FORWARD_ROUND_ROBIN && iRule != OmneStreamEngine.FORWARD_ALL_AND_CASCADE))
        {
            throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "RegInfo");
        }
        PRI_sSrvc = sSrvc;
        PRI_sPage = sPage;
        PRI_iRule = iRule;
    }

    public String getSrvc()
    {
        return PRI_sSrvc;
    }

    public String getPage()
    {
        return PRI_sPage;
    }

    public int getRule()
    {
        return PRI_iRule;
    }
}
}
