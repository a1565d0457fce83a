/*
 * Page whose run does nothing, leaving the reply message unchanged.
 */
using com.prideren.omne.om;

namespace com.prideren.omne.ose {
public class ok : OseStdPage {
  public ok () {}

  public override void OMrunPage (OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang) {}
}
}
