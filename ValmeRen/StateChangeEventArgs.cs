/*
 * Payload of StateChanged: which state changed and its boolean value.
 */
using System;

namespace ValmeRen
{
  public class StateChangeEventArgs : EventArgs
  {
    public StateId State { get; set; }
    public bool Value { get; set; }
  }
}
