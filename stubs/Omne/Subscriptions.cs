// Part of the OMNE stand-in (stubs/Omne): OMSubscriptions, a table of keys (OMField[]) to values
// that finds the values whose every key field matches a message, with its meters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace com.prideren.omne.om {

public class OMSubscriptionMeters {
  protected internal long PRO_lAdditions, PRO_lRemovals, PRO_lMatches, PRO_lGoodMatches, PRO_lBadMatches;

  public long OMgetAdditions() { return PRO_lAdditions; }
  public long OMgetRemovals() { return PRO_lRemovals; }
  public long OMgetMatches() { return PRO_lMatches; }
  public long OMgetGoodMatches() { return PRO_lGoodMatches; }
  public long OMgetBadMatches() { return PRO_lBadMatches; }
}

public class OMSubscriptions {
  private List<KeyValuePair<OMField[], object>> PRI_oEntries = new List<KeyValuePair<OMField[], object>>();
  private OMSubscriptionMeters PRI_oMeters = new OMSubscriptionMeters();

  public void OMadd(OMField[] aoKeys, object oValue) {
    lock (this) {
      if (indexOf(aoKeys) >= 0) {
        throw OMErrors.OMcreate(8, this, "OMadd");
      }
      PRI_oEntries.Add(new KeyValuePair<OMField[], object>(aoKeys, oValue));
      PRI_oMeters.PRO_lAdditions++;
    }
  }

  public object OMfind(OMField[] aoKeys) {
    lock (this) {
      int iAt = indexOf(aoKeys);
      return iAt < 0 ? null : PRI_oEntries[iAt].Value;
    }
  }

  public void OMremove(OMField[] aoKeys) {
    lock (this) {
      int iAt = indexOf(aoKeys);
      if (iAt >= 0) {
        PRI_oEntries.RemoveAt(iAt);
        PRI_oMeters.PRO_lRemovals++;
      }
    }
  }

  // the values whose every key field matches oNm: with data, oNm has that id with that data;
  // without, oNm has that id
  public IList OMmatch(OMNM oNm) {
    IList oFound = new ArrayList();
    lock (this) {
      foreach (KeyValuePair<OMField[], object> oEntry in PRI_oEntries) {
        if (Array.TrueForAll(oEntry.Key, k => oNm.PRO_oFlds.Exists(f => f.PRO_iId == k.PRO_iId
              && (k.OMgetCurLen() == 0 || f.OMgetDataString() == k.OMgetDataString())))) {
          oFound.Add(oEntry.Value);
        }
      }
      PRI_oMeters.PRO_lMatches++;
      if (oFound.Count > 0) {
        PRI_oMeters.PRO_lGoodMatches++;
      } else {
        PRI_oMeters.PRO_lBadMatches++;
      }
    }
    return oFound;
  }

  public OMSubscriptionMeters OMgetMeters() {
    return PRI_oMeters;
  }

  public void OMdump() {
    StringBuilder oBuf = new StringBuilder();
    OMdump(oBuf);
    Console.Out.WriteLine(oBuf.ToString());
  }

  public void OMdump(StringBuilder oBuf) {
    lock (this) {
      oBuf.Append("Subscriptions : " + PRI_oEntries.Count + "\n");
      foreach (KeyValuePair<OMField[], object> oEntry in PRI_oEntries) {
        oBuf.Append("  ");
        foreach (OMField oKey in oEntry.Key) {
          oBuf.Append(oKey.OMgetCurLen() == 0 ? oKey.PRO_iId + " 0 " : oKey.PRO_iId + " 1 " + oKey.OMgetDataString() + " ");
        }
        oBuf.Append(": " + (oEntry.Value is ICollection ? ((ICollection)oEntry.Value).Count : 1) + " entries\n");
      }
    }
  }

  private int indexOf(OMField[] aoKeys) {
    return PRI_oEntries.FindIndex(e => sameKeys(e.Key, aoKeys));
  }

  private static bool sameKeys(OMField[] aoA, OMField[] aoB) {
    if (aoA.Length != aoB.Length) {
      return false;
    }
    for (int c = 0; c < aoA.Length; c++) {
      if (aoA[c].PRO_iId != aoB[c].PRO_iId || aoA[c].OMgetDataString() != aoB[c].OMgetDataString()) {
        return false;
      }
    }
    return true;
  }
}

}
