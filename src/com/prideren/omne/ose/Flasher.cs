/*
 * Observable whose public change method lets outside code mark it changed for observers.
 */
using com.prideren.omne.om;

namespace com.prideren.omne.ose {
public class Flasher : com.prideren.omne.om.Observable {
  public Flasher () {}

  public void change () { setChanged (); }
}
}
