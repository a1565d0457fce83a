/*
 * Open/close callback whose OMcall ignores both the device name and the context.
 */
using System;
using com.prideren.omne.callbacks;

namespace com.prideren.omne.ose
{
public class ose_start_close_callback : OMStdOpenCloseCB
{
    public ose_start_close_callback()
  {
  }

  public override void OMcall(string sDeviceName, Object oContext)
  {
  }
}
}
