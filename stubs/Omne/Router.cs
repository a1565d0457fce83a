// Part of the OMNE stand-in (stubs/Omne): the OMNE router of a device, in this process (no network),
// shared by every channel that names the device. It keeps registrations (rules 1 all, 2 round
// robin, 3 all and cascade, here as 1), forwards requests and routes the answers back, keeps and
// resumes suspended requests, keeps subscriptions and publishes, and runs hot-spare groups.
using System;
using System.Collections.Generic;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel {

internal class OmneRouter {
  private class Pending {
    public OmneChannel oFrom;
    public int iLeft;
  }

  private class Susp {
    public OmneChannel oFrom;
    public OMNM oRq;
    public string sSrvc;
    public bool bResumed;
  }

  private static Dictionary<string, OmneRouter> PRI_oRouters = new Dictionary<string, OmneRouter>();

  private List<OmneChannel> PRI_oChannels = new List<OmneChannel>();
  private Dictionary<string, List<KeyValuePair<OmneChannel, int>>> PRI_oSrvcs = new Dictionary<string, List<KeyValuePair<OmneChannel, int>>>();
  private Dictionary<string, int> PRI_oNextRr = new Dictionary<string, int>();
  private Dictionary<string, Pending> PRI_oPending = new Dictionary<string, Pending>();
  private Dictionary<string, Susp> PRI_oSusp = new Dictionary<string, Susp>();
  private OMSubscriptions PRI_oSubs = new OMSubscriptions();
  private List<OMField[]> PRI_oSubKeys = new List<OMField[]>();
  private Dictionary<string, List<OmneChannel>> PRI_oGroups = new Dictionary<string, List<OmneChannel>>();

  internal static OmneRouter OMget(string sDevice) {
    lock (PRI_oRouters) {
      if (!PRI_oRouters.ContainsKey(sDevice)) {
        PRI_oRouters[sDevice] = new OmneRouter();
      }
      return PRI_oRouters[sDevice];
    }
  }

  internal void attach(OmneChannel oChannel) {
    lock (this) {
      if (!PRI_oChannels.Contains(oChannel)) {
        PRI_oChannels.Add(oChannel);
      }
    }
  }

  // the channel leaves: its registrations, subscriptions, requests and hot-spare places go
  internal void leave(OmneChannel oChannel) {
    List<KeyValuePair<OmneChannel, OMNM>> oOut = new List<KeyValuePair<OmneChannel, OMNM>>();
    lock (this) {
      PRI_oChannels.Remove(oChannel);
      foreach (List<KeyValuePair<OmneChannel, int>> oRegs in PRI_oSrvcs.Values) {
        oRegs.RemoveAll(r => r.Key == oChannel);
      }
      foreach (OMField[] aoKeys in PRI_oSubKeys.ToArray()) {
        unsubscribe(oChannel, aoKeys);
      }
      foreach (string sGroup in new List<string>(PRI_oGroups.Keys)) {
        leaveGroup(oChannel, sGroup, oOut);
      }
      foreach (KeyValuePair<string, Pending> oPair in new List<KeyValuePair<string, Pending>>(PRI_oPending)) {
        if (oPair.Value.oFrom == oChannel) {
          PRI_oPending.Remove(oPair.Key);
        }
      }
      foreach (KeyValuePair<string, Susp> oPair in new List<KeyValuePair<string, Susp>>(PRI_oSusp)) {
        if (oPair.Value.oFrom == oChannel) {
          PRI_oSusp.Remove(oPair.Key);
        }
      }
    }
    deliver(oOut);
  }

  internal void route(OmneChannel oFrom, OMNM oNm) {
    List<KeyValuePair<OmneChannel, OMNM>> oOut = new List<KeyValuePair<OmneChannel, OMNM>>();
    lock (this) {
      dispatch(oFrom, oNm, oOut);
    }
    deliver(oOut);
  }

  private void dispatch(OmneChannel oFrom, OMNM oNm, List<KeyValuePair<OmneChannel, OMNM>> oOut) {
    string sName = oNm.OMgetDataString(0, 0);
    int iKeys = oNm.OMgetFieldCount(32760);
    string sRqId = iKeys > 0 ? oNm.OMgetDataString(32760, iKeys - 1) : null;
    Susp oSusp;

    if (oNm.OMgetFieldCount(32767) > 0) {
      answer(oNm, sRqId, oOut);
      return;
    }
    switch (sName) {
      case "register":
        string sSrvc = oNm.OMgetDataString(0, 1);
        int iRule;
        if (!int.TryParse(oNm.OMgetDataString(10025, 0), out iRule)) {
          iRule = 1;
        }
        if (!PRI_oSrvcs.ContainsKey(sSrvc)) {
          PRI_oSrvcs[sSrvc] = new List<KeyValuePair<OmneChannel, int>>();
        }
        PRI_oSrvcs[sSrvc].RemoveAll(r => r.Key == oFrom);
        PRI_oSrvcs[sSrvc].Add(new KeyValuePair<OmneChannel, int>(oFrom, iRule));
        foreach (KeyValuePair<string, Susp> oPair in new List<KeyValuePair<string, Susp>>(PRI_oSusp)) {
          if (oPair.Value.bResumed && oPair.Value.sSrvc == sSrvc) {
            PRI_oSusp.Remove(oPair.Key);
            forward(oPair.Value.oFrom, oPair.Value.oRq, sSrvc, oOut);
          }
        }
        return;
      case "unregister":
        if (PRI_oSrvcs.ContainsKey(oNm.OMgetDataString(0, 1))) {
          PRI_oSrvcs[oNm.OMgetDataString(0, 1)].RemoveAll(r => r.Key == oFrom);
        }
        return;
      case "subscribe":
        OMField[] aoKeys = subscriptionKeys(oNm);
        List<OmneChannel> oSubscribers = (List<OmneChannel>)PRI_oSubs.OMfind(aoKeys);
        if (oSubscribers == null) {
          oSubscribers = new List<OmneChannel>();
          PRI_oSubs.OMadd(aoKeys, oSubscribers);
          PRI_oSubKeys.Add(aoKeys);
        }
        if (!oSubscribers.Contains(oFrom)) {
          oSubscribers.Add(oFrom);
        }
        return;
      case "unsubscribe":
        unsubscribe(oFrom, subscriptionKeys(oNm));
        return;
      case "add_hot_spare":
        string sGroup = oNm.OMgetDataString(32756, 0);
        if (!PRI_oGroups.ContainsKey(sGroup)) {
          PRI_oGroups[sGroup] = new List<OmneChannel>();
        }
        if (!PRI_oGroups[sGroup].Contains(oFrom)) {
          PRI_oGroups[sGroup].Add(oFrom);
          if (PRI_oGroups[sGroup].Count > 1) {
            oOut.Add(new KeyValuePair<OmneChannel, OMNM>(oFrom, command("enable_quiet_mode")));
          }
        }
        return;
      case "remove_hot_spare":
        leaveGroup(oFrom, oNm.OMgetDataString(32756, 0), oOut);
        return;
      case "resume":
        if (PRI_oSusp.TryGetValue(oNm.OMgetDataString(32747, 0) ?? "", out oSusp)) {
          oSusp.bResumed = true;
          if (registered(oSusp.sSrvc)) {
            PRI_oSusp.Remove(oNm.OMgetDataString(32747, 0));
            forward(oSusp.oFrom, oSusp.oRq, oSusp.sSrvc, oOut);
          }
        }
        return;
      case "abort":
        PRI_oSusp.Remove(oNm.OMgetDataString(32747, 0) ?? "");
        return;
    }
    if (sRqId != null) {
      if (registered(sName ?? "")) {
        forward(oFrom, oNm, sName, oOut);
      } else {
        // nobody serves it: answer suspended, and keep it under a key
        string sKey = "susp_" + OMMisc.OMnextSeqNum();
        PRI_oSusp[sKey] = new Susp { oFrom = oFrom, oRq = oNm, sSrvc = sName ?? "" };
        OMNM oAnswer = new OMNM();
        oNm.OMcopyField(oAnswer, 32760);
        oAnswer.OMaddData(32767, OMRequest.OM_SUSPENDED);
        oAnswer.OMaddData(32765, "0");
        oAnswer.OMaddData(32761, sName ?? "");
        oAnswer.OMaddData(32747, sKey);
        oOut.Add(new KeyValuePair<OmneChannel, OMNM>(oFrom, oAnswer));
      }
      return;
    }
    // anything else is published to every channel holding a matching subscription, once each
    List<OmneChannel> oTo = new List<OmneChannel>();
    foreach (List<OmneChannel> oList in PRI_oSubs.OMmatch(oNm)) {
      foreach (OmneChannel oChannel in oList) {
        if (!oTo.Contains(oChannel)) {
          oTo.Add(oChannel);
          oOut.Add(new KeyValuePair<OmneChannel, OMNM>(oChannel, oNm.OMcopy()));
        }
      }
    }
  }

  private bool registered(string sSrvc) {
    return PRI_oSrvcs.ContainsKey(sSrvc) && PRI_oSrvcs[sSrvc].Count > 0;
  }

  // to every registrant (rules 1 and 3) or the next one (rule 2, the first registrant's rule)
  private void forward(OmneChannel oFrom, OMNM oRq, string sSrvc, List<KeyValuePair<OmneChannel, OMNM>> oOut) {
    List<KeyValuePair<OmneChannel, int>> oRegs = PRI_oSrvcs[sSrvc];
    List<OmneChannel> oTo = new List<OmneChannel>();
    if (oRegs[0].Value == 2) {
      int iNext;
      PRI_oNextRr.TryGetValue(sSrvc, out iNext);
      oTo.Add(oRegs[iNext % oRegs.Count].Key);
      PRI_oNextRr[sSrvc] = iNext + 1;
    } else {
      oRegs.ForEach(r => oTo.Add(r.Key));
    }
    int iKeys = oRq.OMgetFieldCount(32760);
    PRI_oPending[oRq.OMgetDataString(32760, iKeys - 1)] = new Pending { oFrom = oFrom, iLeft = oTo.Count };
    foreach (OmneChannel oChannel in oTo) {
      oOut.Add(new KeyValuePair<OmneChannel, OMNM>(oChannel, oRq.OMcopy()));
    }
  }

  // back to the requester, marked last when every registrant has answered
  private void answer(OMNM oNm, string sRqId, List<KeyValuePair<OmneChannel, OMNM>> oOut) {
    Pending oPending;
    if (sRqId == null || !PRI_oPending.TryGetValue(sRqId, out oPending)) {
      return;
    }
    oPending.iLeft--;
    oNm.OMsetData(32765, oPending.iLeft <= 0 ? "1" : "0");
    if (oPending.iLeft <= 0) {
      PRI_oPending.Remove(sRqId);
    }
    oOut.Add(new KeyValuePair<OmneChannel, OMNM>(oPending.oFrom, oNm));
  }

  private void unsubscribe(OmneChannel oChannel, OMField[] aoKeys) {
    List<OmneChannel> oSubscribers = (List<OmneChannel>)PRI_oSubs.OMfind(aoKeys);
    if (oSubscribers != null && oSubscribers.Remove(oChannel) && oSubscribers.Count == 0) {
      PRI_oSubs.OMremove(aoKeys);
      PRI_oSubKeys.RemoveAll(k => PRI_oSubs.OMfind(k) == null);
    }
  }

  // the first member of a group is active; when it leaves, the next is told
  private void leaveGroup(OmneChannel oChannel, string sGroup, List<KeyValuePair<OmneChannel, OMNM>> oOut) {
    List<OmneChannel> oMembers;
    if (sGroup == null || !PRI_oGroups.TryGetValue(sGroup, out oMembers)) {
      return;
    }
    int iAt = oMembers.IndexOf(oChannel);
    if (iAt >= 0) {
      oMembers.RemoveAt(iAt);
      if (iAt == 0 && oMembers.Count > 0) {
        oOut.Add(new KeyValuePair<OmneChannel, OMNM>(oMembers[0], command("disable_quiet_mode")));
      }
    }
  }

  // the key of a subscribe: fields with data must match, the ids given in 32762 must be present
  private static OMField[] subscriptionKeys(OMNM oNm) {
    List<OMField> oKeys = new List<OMField>();
    foreach (OMField oFld in oNm.PRO_oFlds) {
      if (oFld.PRO_iId == 32762) {
        oKeys.Add(new OMField(int.Parse(oFld.OMgetDataString())));
      } else if (oFld.PRO_iId != 0) {
        oKeys.Add(oFld);
      }
    }
    return oKeys.ToArray();
  }

  private static OMNM command(string sName) {
    OMNM oNm = new OMNM();
    oNm.OMaddData(0, sName);
    return oNm;
  }

  private static void deliver(List<KeyValuePair<OmneChannel, OMNM>> oOut) {
    foreach (KeyValuePair<OmneChannel, OMNM> oPair in oOut) {
      oPair.Key.OMreceive(oPair.Value);
    }
  }
}

}
