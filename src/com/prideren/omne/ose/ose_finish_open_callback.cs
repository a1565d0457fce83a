/*
 * Runs once an engine's channel has opened and resends the engine's standing requests. It sends an
 * add-hot-spare request when a group is set, then requests for each activated, non-tacit watch,
 * and finally a registration request for each registration.
 */
namespace com.prideren.omne.ose
{
	using OMNEVerse = com.prideren.omne.om.OMNEVerse;
	using OMStdOpenCloseCB = com.prideren.omne.callbacks.OMStdOpenCloseCB;

	public class ose_finish_open_callback : OMStdOpenCloseCB
	{

	  public ose_finish_open_callback()
	  {
	  }

          public override void OMcall(string sDeviceName, object oContext)
          {
            OmneStreamEngine oSe = (OmneStreamEngine)oContext;

            // An engine that is stopped or cleaned gets nothing sent.
            if (oSe.stopped() || oSe.cleaned())
            {
          return;
        }

            if (oSe.PRO_sHotSpareGrp != null)
            {
              oSe.PRO_oChannel.sendMsg(oSe.buildAddHotSpareRq(oSe.PRO_sHotSpareGrp));
        }

            WatchInfo oInfo;
            System.Collections.IList oList;

            for (int i = 0; i < oSe.PRO_oWatches.Count; i++)
        {

              oInfo = (WatchInfo)oSe.PRO_oWatches[i];

              if (oInfo.isActivated() && !oInfo.isTacit())
          {

                if (oInfo.getType() == WatchInfo.WATCH_UPDATES || oInfo.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES)
                {
                  // Image-and-updates watches send both requests, with the raw updates request
                  // going out before the image request.
                  oSe.PRO_oChannel.sendRawMsg(oInfo.buildUpdatesRq());
            }

                if (oInfo.getType() == WatchInfo.WATCH_IMAGE || oInfo.getType() == WatchInfo.WATCH_IMAGE_AND_UPDATES)
                {
                  // The stored request is reset before its message is sent again.
                  oInfo.PRO_oRequest.OMreset();

                  oSe.PRO_oChannel.sendMsg(oInfo.PRO_oRequest.OMgetRqNM());
            }
          }
        }

            // Copies the registrations into a list so the loop indexes a snapshot.
            oList = new System.Collections.ArrayList(oSe.PRO_oRegistrations.Values);

            for (int i = 0, imax = oList.Count; i < imax; i++)
        {
              oSe.PRO_oChannel.sendMsg(oSe.buildRegRq((RegInfo)oList[i]));
        }
    }
	}

}
