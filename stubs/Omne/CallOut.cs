// Part of the OMNE stand-in (stubs/Omne): Observable/Observer and the callout, a timer table on its
// own thread that notifies an Observable's observers when its time is up.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace com.prideren.omne.om {

public interface Observer {
  void update(Observable oObservable, object oArg);
}

public class Observable {
  private List<Observer> PRI_oObservers = new List<Observer>();
  private bool PRI_bChanged;

  public void addObserver(Observer oObserver) {
    lock (PRI_oObservers) {
      if (!PRI_oObservers.Contains(oObserver)) {
        PRI_oObservers.Add(oObserver);
      }
    }
  }

  public void deleteObserver(Observer oObserver) {
    lock (PRI_oObservers) {
      PRI_oObservers.Remove(oObserver);
    }
  }

  protected internal void setChanged() {
    lock (PRI_oObservers) {
      PRI_bChanged = true;
    }
  }

  public void notifyObservers(object oArg) {
    Observer[] aoCopy;
    lock (PRI_oObservers) {
      if (!PRI_bChanged) {
        return;
      }
      PRI_bChanged = false;
      aoCopy = PRI_oObservers.ToArray();
    }
    foreach (Observer oObserver in aoCopy) {
      oObserver.update(this, oArg);
    }
  }
}

public class OMCallOut {
  private class Entry {
    public object oArg;
    public bool bRepeat;
    public long lMs;
    public DateTime oDue;
  }

  private Dictionary<Observable, Entry> PRI_oEntries = new Dictionary<Observable, Entry>();
  private bool PRI_bClosed;

  public OMCallOut() {
    Thread oThread = new Thread(run);
    oThread.IsBackground = true;
    oThread.Name = "OMCallOut";
    oThread.Start();
  }

  public void OMinsert(Observable oObs, object oArg, bool bRepeat, long lMs) {
    lock (this) {
      if (PRI_bClosed) {
        throw OMErrors.OMcreate(11, this, "OMinsert");
      }
      if (PRI_oEntries.ContainsKey(oObs)) {
        throw OMErrors.OMcreate(8, this, "OMinsert");
      }
      PRI_oEntries[oObs] = new Entry { oArg = oArg, bRepeat = bRepeat, lMs = lMs, oDue = DateTime.UtcNow.AddMilliseconds(lMs) };
      Monitor.PulseAll(this);
    }
  }

  public void OMdelete(Observable oObs) {
    lock (this) {
      if (PRI_bClosed) {
        throw OMErrors.OMcreate(11, this, "OMdelete");
      }
      if (!PRI_oEntries.Remove(oObs)) {
        throw OMErrors.OMcreate(7, this, "OMdelete");
      }
    }
  }

  public void OMclose() {
    lock (this) {
      PRI_bClosed = true;
      PRI_oEntries.Clear();
      Monitor.PulseAll(this);
    }
  }

  public void OMdump() {
    StringBuilder oBuf = new StringBuilder();
    OMdump(oBuf);
    Console.Out.WriteLine(oBuf.ToString());
  }

  public void OMdump(StringBuilder oBuf) {
    lock (this) {
      oBuf.Append("CallOut entries : " + PRI_oEntries.Count + (PRI_bClosed ? " (closed)" : "") + "\n");
      foreach (KeyValuePair<Observable, Entry> oPair in PRI_oEntries) {
        long lLeft = (long)(oPair.Value.oDue - DateTime.UtcNow).TotalMilliseconds;
        oBuf.Append("  " + oPair.Key.GetType().Name + " (" + oPair.Key.GetHashCode() + ") : " + Math.Max(0, lLeft)
                    + " ms left of " + oPair.Value.lMs + (oPair.Value.bRepeat ? ", repeating" : "") + "\n");
      }
    }
  }

  private void run() {
    while (true) {
      Observable oDue = null;
      object oArg = null;
      lock (this) {
        if (PRI_bClosed) {
          return;
        }
        DateTime oNow = DateTime.UtcNow, oNext = DateTime.MaxValue;
        foreach (KeyValuePair<Observable, Entry> oPair in PRI_oEntries) {
          if (oPair.Value.oDue <= oNow) {
            oDue = oPair.Key;
            break;
          }
          if (oPair.Value.oDue < oNext) {
            oNext = oPair.Value.oDue;
          }
        }
        if (oDue == null) {
          Monitor.Wait(this, oNext == DateTime.MaxValue ? Timeout.Infinite : (int)Math.Max(1, (oNext - oNow).TotalMilliseconds));
          continue;
        }
        Entry oEntry = PRI_oEntries[oDue];
        oArg = oEntry.oArg;
        if (oEntry.bRepeat) {
          oEntry.oDue = oNow.AddMilliseconds(oEntry.lMs);
        } else {
          PRI_oEntries.Remove(oDue);
        }
      }
      try {
        oDue.notifyObservers(oArg);
      } catch (Exception e) {
        OMMisc.OMtrace("OMCallOut: " + e.Message);
      }
    }
  }
}

}
