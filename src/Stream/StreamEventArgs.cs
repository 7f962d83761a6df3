using System;
using System.Linq;

namespace CalleVik.Stream
{
  /// <summary>
  /// Raw message payload for create when recieved from subscription
  /// </summary>
  public class StreamEventArgs : EventArgs
  {
    //Raw message payload
    private ReadOnlyMemory<byte> payload;

    /// <summary>
    /// Read-only memory over the received message body, passed on for deserialisation.
    /// </summary>
    public ReadOnlyMemory<byte> Payload 
    {
      get { return payload; }
      set { payload = value; }
    }
  }
}
