/*
 * Page that sets the engine's quiet-mode flag, then notifies any registered command callback with
 * ENABLE_QUIET_MODE and a null context.
 */
using System;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
public class enable_quiet_mode : OseStdPage
{
    public enable_quiet_mode()
  {
  }

  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
  {
    OmneStreamEngine oSe = getEngine();
    oSe.PRO_bQuietMode = true;
    if (oSe.PRO_oCmdCb != null)
    {
      // Callback exceptions are swallowed, so the flag stays set and the page still succeeds.
      try
      {
        oSe.PRO_oCmdCb.notify(OmneStreamEngine.ENABLE_QUIET_MODE, null);
      }
      catch (Exception)
      {
      }
    }
  }
}
}
