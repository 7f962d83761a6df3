/*
 * Groups stream packs under a title and duration, and hashes them into Name using the Name values
 * of their items.
 */
using System.Collections.Generic;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace CalleVik.Stream {
  [MessagePack.MessagePackObject()]
  public class StreamScenario : IStream {
    [MessagePack.Key(0)]
    public int Name { get => name; set => name = value; }
    [MessagePack.Key(1)]
    public string Title { get => title; set => title = value; }
    [MessagePack.Key(2)]
    public float Duration { get => duration; set => duration = value; }
    [MessagePack.Key(3)]
    public bool Clear { get => clear; set => clear = value; }
    [MessagePack.Key(4)]
    public IList<StreamPack> Content { get => content; set => content = value; }
    [MessagePack.IgnoreMember]
    public int Size { get => size; set => size = value; }
    [MessagePack.IgnoreMember]
    public Mesh Preview { get => preview; set => preview = value; }

    int name = Utils.PrimeInit; // Prevent name zero
    string title;
    float duration = 60F;
    bool clear;
    IList<StreamPack> content;
    int size;
    Mesh preview;

    public StreamScenario() { }

    /// <summary>
    /// Shallow copy, so Content and Preview are shared with the original.
    /// </summary>
    public StreamScenario Clone() { return (StreamScenario) MemberwiseClone(); }
    /// <summary>
    /// Title must be non-null. Unlike the flags elsewhere, 13 is added when Clear is false.
    /// </summary>
    public void CreateNameHash() {
      Name = (Name * Utils.Prime) + Title.GetHashCode();
      Name = (Name * Utils.Prime) + Duration.GetHashCode();
      Name += Clear ? 0 : 13;

      // Item names are summed, so their order does not matter, and a pack with no items adds 1.
      // Example: packs holding items named a and b plus one empty pack add a + b + 1. Items should
      // be hashed first, or each contributes Utils.PrimeInit.
      if (Content != null && Content.Count > 0) {
        foreach (var pack in Content) {
          if (pack.Create != null && pack.Create.Count > 0) {
            foreach (var stream in pack.Create) {
              Name += stream.Name;
            }
          }
          else {
            Name += 1;
          }
        }
      }
    }
  }
}
