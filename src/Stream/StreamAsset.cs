using System;
using MessagePack;

namespace CalleVik.Stream
{
  /// <summary>
  /// Global Asset Object
  /// </summary>
  [MessagePackObjectAttribute]
  public class StreamAsset : IStream
  {
    [Key(0)]
    //Unique name
    public int Name { get => name; set => name = value; }
    /// <summary>
    /// Same seed as other stream objects, though nothing here hashes this asset's content.
    /// </summary>
    int name = Utils.PrimeInit;

    [Key(1)]
    //Type of asset
    public byte Type { get => type; set => type = value; }
    byte type;

    [Key(2)]
    //Raw data
    public byte[] Data { get => data; set => data = value; }
    byte[] data;

    /// <summary>
    /// Local-only size, left out of the MessagePack keys.
    /// </summary>
    [IgnoreMember]
    public int Size { get => size; set => size = value; }
    int size;

    public StreamAsset()
    {
    }
  }
}
