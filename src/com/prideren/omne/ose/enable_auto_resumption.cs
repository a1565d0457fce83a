/*
 * Page that turns the stream engine's automatic resumption on by calling autoResumption(true); it
 * writes nothing to the reply.
 */
namespace com.prideren.omne.ose
{
public class enable_auto_resumption : OmneStreamEnginePage
{
    public enable_auto_resumption()
  {
  }

  public override void OMrunPage(com.prideren.omne.om.OMNEVerse oVerse, string sDeviceName,
                                 com.prideren.omne.om.OMNM oReadNM, com.prideren.omne.om.OMMessage oWriteMsg, string sLang)
  {
    OmneStreamEngine oSe = getEngine(oVerse, oReadNM);
    oSe.autoResumption(true);
  }
}
}
