/*
 * Button event payload; Value is nullable and is copied unchanged from the internal event.
 */
using System;

namespace ValmeRen
{
  public class ButtonInputEventArgs : EventArgs
  {
    public ButtonId Button { get; set; }
    public bool? Value { get; set; }
  }
}
