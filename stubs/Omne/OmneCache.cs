// Part of the OMNE stand-in (stubs/Omne): OmneCache, messages merged per key, the key being the
// values of the given field ids.
using System.Collections;
using System.Collections.Generic;
using System.Text;
using com.prideren.omne.om;

namespace com.prideren.omne.cache {

public class OmneCache {
  private int[] PRI_aiKeys;
  private Dictionary<string, OMNM> PRI_oNms;
  private List<string> PRI_oChanged = new List<string>();

  public OmneCache(int[] aiKeys) : this(16, aiKeys) {
  }

  public OmneCache(int iSize, int[] aiKeys) {
    PRI_aiKeys = (int[])aiKeys.Clone();
    PRI_oNms = new Dictionary<string, OMNM>(iSize);
  }

  public void update(OMNM oNm) {
    StringBuilder oKey = new StringBuilder();
    foreach (int iId in PRI_aiKeys) {
      oKey.Append(iId + "=" + oNm.OMgetDataString(iId, 0) + " ");
    }
    string sKey = oKey.ToString();
    if (!PRI_oNms.ContainsKey(sKey)) {
      PRI_oNms[sKey] = new OMNM();
    }
    PRI_oNms[sKey].OMmerge(oNm);
    if (!PRI_oChanged.Contains(sKey)) {
      PRI_oChanged.Add(sKey);
    }
  }

  public IList getChanged() {
    IList oList = new ArrayList();
    foreach (string sKey in PRI_oChanged) {
      oList.Add(PRI_oNms[sKey]);
    }
    PRI_oChanged.Clear();
    return oList;
  }

  public void dump(StringBuilder oBuf) {
    oBuf.Append("       Mux keys : " + PRI_oNms.Count + "\n");
    foreach (string sKey in PRI_oNms.Keys) {
      oBuf.Append("                  " + sKey + (PRI_oChanged.Contains(sKey) ? "(changed)" : "") + "\n");
    }
  }
}

}
