/*
 * Audio data serialized with MessagePack, whose Name becomes a rolling hash of data length and
 * local path.
 */
using MessagePack;

namespace CalleVik.Stream {
  [MessagePackObject]
  public class StreamAudio : IStream {
    // Portable Properties
    [Key(0)] public int Name { get; set; } = Utils.PrimeInit;
    [Key(1)] public byte[] Data { get; set; }

    // Nonserializable Properties
    [IgnoreMember] public int Size { get; set; } = 1;
    [IgnoreMember] public string Path { get; set; }

    public StreamAudio() {
    }

    /// <summary>
    /// Data and Path must be set, and repeated calls keep folding into the current Name.
    /// </summary>
    public void CreateNameHash() {
      Name = Name * Utils.Prime + Data.Length;
      Name = Name * Utils.Prime + Path.GetHashCode();
      Size = Data.Length;
    }
  }
}
