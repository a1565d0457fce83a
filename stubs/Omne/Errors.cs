// Part of the OMNE stand-in (stubs/Omne): errors, the common base class and the small helpers of
// the OMNE runtime, written from their callers in src/ and from STANDIN.md.
using System;
using System.Collections.Generic;
using System.Threading;

namespace com.prideren.omne.om {

public class OMPrimal {
}

public class OMException : Exception {
  protected internal int PRO_iLastError;

  public OMException(int iCode, string sMsg) : base(sMsg) {
    PRO_iLastError = iCode;
  }

  public int OMgetLastError() {
    return PRO_iLastError;
  }
}

public class OMErrors {
  public const int OM_PROTOCOL = 6;

  public static OMException OMcreate(int iCode, object oSource, string sMethod) {
    return new OMException(iCode, describe(iCode, oSource, sMethod));
  }

  public static OMException OMappend(OMException oEx, int iCode, object oSource, string sMethod) {
    return new OMException(iCode, oEx.Message + "; " + describe(iCode, oSource, sMethod));
  }

  private static string describe(int iCode, object oSource, string sMethod) {
    string sType = oSource is Type ? ((Type)oSource).Name : oSource.GetType().Name;
    return sType + "." + sMethod + ": error " + iCode;
  }
}

public class OMMisc {
  private static long PRI_lSeqNum;
  private static Dictionary<string, string> PRI_oVersions = new Dictionary<string, string>();

  public static string OMrightAdjust(string sText, int iWidth) {
    return sText.PadLeft(iWidth);
  }

  public static long OMnextSeqNum() {
    return Interlocked.Increment(ref PRI_lSeqNum);
  }

  public static void OMtrace(string sText) {
    Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + sText);
  }

  public static void OMappendVersion(string sComponent, string sVersion) {
    lock (PRI_oVersions) {
      PRI_oVersions[sComponent] = sVersion;
    }
  }
}

}
