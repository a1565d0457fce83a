using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
	/// <summary> This page enables a watch by id so non-page tasks can enable
	/// watches in a synchronous fashion.
	/// </summary>
	public class enable_watch : OmneStreamEnginePage
	{
        public enable_watch()
        {
            OMsetHelp("MNM_OMNESTREAMENGINE_NAME 1 data MNM_INDEX_FIELD 1 data + \n");
        }

		public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, 
                OMNM oReadNM, 
				OMMessage oWriteMsg, System.String sLang)
		{
			OmneStreamEngine oVE = getEngine(oVerse, oReadNM);
			
			int iId = OMPage.getParamInt(oReadNM, OmneStreamEngineCmd.OM_DICT_INDEX_FIELD);
			System.Collections.IList l = oVE.getWatchList();
			
			// The id is a position in the engine's current watch list; a position outside that
			// list is a protocol error.
			if (iId < 0 || iId >= l.Count)
			{
				throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, this, "enable_watch");
			}
			
			oVE.enableWatch((WatchInfo) l[iId]);
		}
	}
}
