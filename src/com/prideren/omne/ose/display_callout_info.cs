/*
 * Page that renders the engine's callout object through OMdump into a buffer and appends that text
 * to the written message under a fresh empty OMNM.
 */
using System.Text;
using com.prideren.omne.om;

namespace com.prideren.omne.ose
{
public class display_callout_info : OmneStreamEnginePage
{
    public display_callout_info()
  {
  }

  public override void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang)
  {
    OmneStreamEngine oSe = getEngine(oVerse, oReadNM);
    OMNM oNm = new OMNM();

    System.Text.StringBuilder oBuf = new System.Text.StringBuilder();
    oSe.PRO_oCallOut.OMdump(oBuf);
    OMPage.appendText(oWriteMsg, oNm, oBuf.ToString());
  }
}
}
