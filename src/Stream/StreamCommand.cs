/*
 * Command message serialized with MessagePack as a Name, a Type byte and a command string, with
 * Size kept out of the payload.
 */
using MessagePack;

namespace CalleVik.Stream {
  [MessagePackObject]
  public class StreamCommand : IStream {
    // Portable Properties   
    [Key(0)] public int Name { get; set; }
    [Key(1)] public byte Type { get; set; }
    [Key(2)] public string Command { get; set; }

    // Nonserializable Properties
    [IgnoreMember] public int Size { get; set; }

    public StreamCommand() {
    }
  }
}
