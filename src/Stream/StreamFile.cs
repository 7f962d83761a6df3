/*
 * Top-level MessagePack container with user, platform byte, integer Date, Version defaulting to 1
 * and the list of content packs.
 */
using MessagePack;
using System.Collections.Generic;

namespace CalleVik.Stream {
  [MessagePackObject]
  public class StreamFile {
    // Portable Properties
    [Key(0)] public string User { get; set; }
    [Key(1)] public byte Platform { get; set; }
    [Key(2)] public int Date { get; set; }
    [Key(3)] public IList<StreamPack> Content { get; set; }
    [Key(4)] public byte Version { get; set; } = 1;

    /// <summary>
    /// Content starts as an empty list, so packs can be added right after construction.
    /// </summary>
    public StreamFile() {
      Content = new List<StreamPack>();
    }
  }
}
