/*
 * Names a file by Path and File together with an Action byte, and derives Name from them.
 */
using System;
namespace CalleVik.Stream {
  [MessagePack.MessagePackObject()]
  public class StreamReference : IStream {
    [MessagePack.Key(0)]
    public int Name { get => name; set => name = value; }
    [MessagePack.Key(1)]
    public string Path { get => path; set => this.path = value; }
    [MessagePack.Key(2)]
    public string File { get => file; set => file = value; }
    [MessagePack.Key(3)]
    public byte Action { get => action; set => action = value; }
    [MessagePack.IgnoreMember]
    public int Size { get => size; set => size = value; }

    int name = Utils.PrimeInit; // Prevent name zero
    string path;
    string file;
    byte action = 3;
    int size = 1;

    public StreamReference() { }
    public void GenerateNameHash() {
      // Joins Path and File with Utils.ReferenceSeparator, hashes the string and adds Action in a
      // single fold; a null Path or File becomes empty in the interpolation.
      Name = (Name * Utils.Prime) + $"{Path}{Utils.ReferenceSeparator}{File}".GetHashCode() + Action;
    }
  }
}
