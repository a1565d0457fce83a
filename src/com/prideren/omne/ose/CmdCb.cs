/*
 * Callback interface notified with an integer command code and a context object.
 */
namespace com.prideren.omne.ose {
public interface CmdCb {
  void notify (int iCmd, object oContext);
}
}
