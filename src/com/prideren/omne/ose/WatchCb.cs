/*
 * Callback notified with a message, an integer type, a watch and a context.
 */
using com.prideren.omne.om;

namespace com.prideren.omne.ose {
public interface WatchCb {
  void notify (OMNM oNM, int iType, WatchInfo oWatch, object oContext);
}
}
