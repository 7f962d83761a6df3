using System;

namespace CalleVik.Stream
{
  /// <summary>
  /// Recipient of a sync request
  /// </summary>
  public class SyncEventArgs : EventArgs
  {
    //Sync Recipient
    private string receiver;

    /// <summary>
    /// Who should answer a sync request.
    /// </summary>
    public string Receiver
    {
      get { return receiver; }
      set { receiver = value; }
    }
  }
}
