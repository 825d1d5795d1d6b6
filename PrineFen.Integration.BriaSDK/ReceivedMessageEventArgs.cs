/*
 * Packages one message string as EventArgs data for event handlers.
 */
using System;

namespace PrineFen.Integration.BriaSDK {
  public class ReceivedMessageEventArgs : EventArgs {
    public ReceivedMessageEventArgs(string message) {
      Message = message;
    }

    /// <summary>
    /// Set only by the constructor; null is kept as passed.
    /// </summary>
    public string Message { get; private set; }
  }
}
