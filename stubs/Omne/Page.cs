// Part of the OMNE stand-in (stubs/Omne): the page base class that the OMNE host runs as an admin
// command or a service, the callback base classes, and the file stream that writes messages.
using System;
using System.IO;
using com.prideren.omne.om;

namespace com.prideren.omne.om {

public abstract class OMPage {
  public const int OM_DICT_MULTI_LINE_TEXT = 20002;
  protected string PRO_sCategory;
  protected string PRO_sHelp = "";

  public abstract void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang);

  public void OMsetHelp(string sHelp) {
    PRO_sHelp = sHelp;
  }

  public string OMgetHelp() {
    return PRO_sHelp;
  }

  public static string getParam(OMNM oNm, int iId) {
    string sValue = oNm.OMgetDataString(iId, 0);
    if (sValue == null) {
      throw OMErrors.OMcreate(11, typeof(OMPage), "getParam");
    }
    return sValue;
  }

  public static string getOptParam(OMNM oNm, int iId) {
    return oNm.OMgetDataString(iId, 0) ?? "";
  }

  public static int getParamInt(OMNM oNm, int iId) {
    int iValue;
    if (!int.TryParse(getParam(oNm, iId), out iValue)) {
      throw OMErrors.OMcreate(OMErrors.OM_PROTOCOL, typeof(OMPage), "getParamInt");
    }
    return iValue;
  }

  public static void appendText(OMMessage oMsg, OMNM oNm, string sText) {
    oNm.OMaddData(OM_DICT_MULTI_LINE_TEXT, sText);
    oMsg.OMappendMsg(oNm.OMwriteMsg());
  }

  public static void addLine(OMNM oNm) {
    oNm.OMaddData(OM_DICT_MULTI_LINE_TEXT, "\n");
  }
}

public interface OMTimerCallback {
  void OMcall(string sDeviceName, object oContext);
}

public class OMFileStream {
  private StreamWriter PRI_oOut;

  // iMode 2 writes (the only mode src/ uses); sName names the stream
  public OMFileStream(int iMode, string sFile, string sName) {
    if (iMode != 2) {
      throw OMErrors.OMcreate(6, this, "OMFileStream");
    }
    PRI_oOut = new StreamWriter(sFile, false);
  }

  // each NM of the message on one line, in the OMdump notation
  public void OMputMessage(OMMessage oMsg) {
    foreach (OMNM oNm in oMsg.OMgetNMs()) {
      PRI_oOut.WriteLine(oNm.ToString());
    }
  }

  public void OMcloseStream() {
    PRI_oOut.Close();
  }
}

}

namespace com.prideren.omne.callbacks {

public abstract class OMStdOpenCloseCB {
  public abstract void OMcall(string sDeviceName, object oContext);
}

}
