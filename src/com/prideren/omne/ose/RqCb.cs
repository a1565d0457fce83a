/*
 * Callback notified with a request, a response message and the request's context object.
 */
using com.prideren.omne.om;

namespace com.prideren.omne.ose {
public interface RqCb {
  void notify (OMRequest oRq, OMNM oNM, object oContext);
}
}
